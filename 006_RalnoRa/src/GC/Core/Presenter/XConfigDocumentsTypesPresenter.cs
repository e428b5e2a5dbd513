/*
 * Manages document-type records (XConfigDocumentsTypesBE) for the UI and describes the grid
 * columns that each kind of document shows. The list lives in
 * GlobalVars.GlobalListXConfigDocumentsTypes. Save and Delete first write through
 * DocumentTypeProvider, then patch that shared list in place, then log through
 * DataOperationsManager and push a Create, Update or Delete to subscribers via Notify. The
 * instance attaches itself to SubscriberManager on construction. GetDocumentVisibleFields picks a
 * default column set by DocumentType (3 stock, 0 or 1 sale, 2 receipt) and then overlays the
 * per-document settings that SaveDocumentVisibleFields stores through ConfigProvider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// XConfigDocumentsTypesPresenter class.
    /// </summary>
    public class XConfigDocumentsTypesPresenter : PresenterBase<XConfigDocumentsTypesBE>, IProvider
    {
        #region Fields

        /// <summary>
        /// Random per-instance identifier exposed as ProviderKey, so each presenter instance is a
        /// distinct provider even when several exist at once.
        /// </summary>
        private string _providerKey = Guid.NewGuid().ToString();
        /// <summary>
        /// Subscribers that Notify iterates; Attach keeps it free of duplicate SubscriberKey
        /// values.
        /// </summary>
        private List<ISubscriber> _subscribers = new List<ISubscriber>();
        /// <summary>
        /// The only type this provider announces changes for; Notify is always called with this
        /// type in this class.
        /// </summary>
        private List<Type> _providingTypes = new List<Type> { typeof(XConfigDocumentsTypesBE) };
        /// <summary>
        /// Used only by HasDocuments; Delete and ValidateDocType build their own
        /// SalesDocumentProvider instances instead.
        /// </summary>
        private SalesDocumentProvider _provider = new SalesDocumentProvider();
        /// <summary>
        /// Shared by GetEntity, Save, GetDocumentType and UpdateDocumentsOrder for reading and
        /// writing document-type records.
        /// </summary>
        private DocumentTypeProvider docTypeProvider = new DocumentTypeProvider();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="XConfigDocumentsTypesPresenter"/> class.
        /// </summary>
        public XConfigDocumentsTypesPresenter()
        {
            // Registers with the global manager as soon as the presenter exists, so subscribers
            // can be wired to it before any Save or Delete raises a notification.
            SubscriberManager.Attach(this);
        }

        /// <summary>
        /// finalizes an instance of the <see cref="XConfigDocumentsTypesPresenter"/> class.
        /// </summary>
        ~XConfigDocumentsTypesPresenter()
        {
            // Unregistration happens only when the garbage collector finalizes the object, not at
            // a predictable point, so the registration can outlive the presenter's actual use.
            SubscriberManager.Detach(this);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Loads the data.
        /// </summary>
        public override List<XConfigDocumentsTypesBE> GetEntityList(bool LoadFullData = false)
        {
            // Returns the shared global list itself, not a copy, and ignores LoadFullData. Changes
            // a caller makes to the returned list change the cache that Save and Delete maintain.
            return GlobalVars.GlobalListXConfigDocumentsTypes;
        }

        /// <summary>
        /// Retrieves an entity.
        /// </summary>
        public override XConfigDocumentsTypesBE GetEntity<K>(K id)
        {
            // Convert generic argument to acepted type
            if (Int32.TryParse((string)Convert.ChangeType(id, typeof(string)), out int int_id))
                return docTypeProvider.Get(int_id);
            else
                return null;
        }

        /// <summary>
        /// Persists the specified entity.
        /// </summary>
        public override bool Save(XConfigDocumentsTypesBE docType, bool isNew)
        {
            // Any exception, from validation, persistence, reload or the cache update, is
            // swallowed and reported only as a false return, with no message shown.
            try
            {
                // forSave is true here, so for an existing record the check that blocks changing
                // InvoiceType once documents exist also runs.
                FunctionResponse Fr = ValidateDocType(docType, isNew, forSave: true);

                // Persistence, cache and notifications are reached only when every validation rule
                // passed; otherwise all collected errors are shown together in one warning.
                if (Fr.Success)
                {
                    if (isNew)
                    {
                        // New records are saved with loginfo true, while updates further down pass
                        // false.
                        if (docTypeProvider.Save(docType, loginfo: true))
                        {
                            // Reloads the record by its KeyId after saving, so the object added to
                            // the cache and sent to subscribers is the one the provider returns
                            // for that key rather than the caller's instance.
                            docType = docTypeProvider.Get(docType.KeyId);

                            // Logging comes after the reload, so it records the reloaded object.
                            DataOperationsManager.OnCreate(docType);

                            // Appends to the shared list, so a new type shows up at the end of the
                            // list and LastDocTypeIndex then points at it.
                            GlobalVars.GlobalListXConfigDocumentsTypes.Add(docType);

                            // Notification
                            Notify(typeof(XConfigDocumentsTypesBE), docType, NotifyingAction.Create);

                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        // On update the caller's instance is saved and cached as-is, with no
                        // reload from the provider.
                        if (docTypeProvider.Save(docType, loginfo: false))
                        {
                            // Logging data operation
                            DataOperationsManager.OnUpdate(docType);

                            // Locates the cached entry by Id. If no entry has that Id, FindIndex
                            // gives -1 and the indexer below throws, which the catch turns into
                            // false even though the provider save already succeeded.
                            int index = GlobalVars.GlobalListXConfigDocumentsTypes.FindIndex(x => x.Id == docType.Id);
                            // Replaces the cached object by reference, so the cache and every
                            // subscriber now hold the caller's instance.
                            GlobalVars.GlobalListXConfigDocumentsTypes[index] = docType;

                            // Notification
                            Notify(typeof(XConfigDocumentsTypesBE), docType, NotifyingAction.Update);

                            return true;
                        }
                        return false;
                    }
                }
                else
                {
                    // Fr.GetErrorMessage combines the ErrorList filled by ValidateDocType, so the
                    // user sees every failed rule at once rather than only the first.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33101), Fr.GetErrorMessage());
                    return false;
                }
            }
            catch (Exception)
            {
                // Returning false without rethrowing means callers cannot tell an exception apart
                // from a validation or provider failure.
                return false;
            }
        }

        /// <summary>
        /// Irreversibly removes the specified entity.
        /// </summary>
        public override bool Delete(XConfigDocumentsTypesBE docType)
        {
            // Stays None when no confirmation is asked, which is why the next condition also
            // accepts the preference being off.
            MessageResult result = MessageResult.None;
            // The confirmation dialog depends on the user's AskUpdateConfirmation preference,
            // which also governs this delete.
            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                result = MessageDispatcher.Show(Language.Translate(33921), Language.Translate(33922), MessageButton.YesNo, MessageImage.Question);

            // Proceeds when the user answered Yes, or when the preference is off and no dialog was
            // shown. Any other answer returns false with no further message.
            if (result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                // Fresh provider instances are created for this call; the typeProvider here is
                // separate from the docTypeProvider field.
                SalesDocumentProvider docProvider = new SalesDocumentProvider();
                DocumentTypeProvider typeProvider = new DocumentTypeProvider();
                DocumentCounterProvider cntProvider = new DocumentCounterProvider();

                // First guard: a type that still has document counters cannot be deleted. The
                // delete is never attempted, so nothing changes in storage or cache.
                if (docType != null && cntProvider.DocumentHasCounters(docType.Id))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33923), Language.Translate(47231));

                    return false;
                }

                // Second guard, checked only after counters: a type used by existing sales
                // documents (non-zero count) is also refused.
                if (docType != null && docProvider.CountDocumentTypes(docType.Id) != 0)
                {
                    MessageDispatcher.Show(Language.Translate(321));

                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33923), Language.Translate(33924));

                    return false;
                }

                // A null docType skips both guards and lands in the else branch with the generic
                // warning, because every condition here checks docType first.
                if (docType != null && typeProvider.Delete(docType))
                {
                    // Logging data operation
                    DataOperationsManager.OnDelete(docType);

                    // The cache must hold an entry with this Id. RemoveAt(-1) throws, and this
                    // method has no try block to catch it.
                    int index = GlobalVars.GlobalListXConfigDocumentsTypes.FindIndex(x => x.Id == docType.Id);
                    GlobalVars.GlobalListXConfigDocumentsTypes.RemoveAt(index);

                    // Notification
                    Notify(typeof(XConfigDocumentsTypesBE), docType, NotifyingAction.Delete);

                    // The success message receives the type's Description as its argument.
                    MessageDispatcher.ViewMessage(Language.Translate(33923), Language.Translate(33925, docType.Description));

                    return true;
                }
                else
                {
                    // Shown both for a null docType and for a provider Delete that returned false.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33923), Language.Translate(33924));

                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            // Same shared list as GetEntityList, returned through the non-generic IList view;
            // LoadFullData has no effect.
            return GlobalVars.GlobalListXConfigDocumentsTypes;
        }

        /// <summary>
        /// Persists the specified entity.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            // The cast throws InvalidCastException for any other type. That happens before the
            // typed Save's try block, so it reaches the caller instead of becoming false.
            return Save((XConfigDocumentsTypesBE)value, isNew);
        }

        /// <summary>
        /// Irreversibly removes the specified entity.
        /// </summary>
        public override bool Delete(object value)
        {
            // The cast throws for non-matching types; a null value passes the cast and is handled
            // by the typed Delete's null checks.
            return Delete((XConfigDocumentsTypesBE)value);
        }

        /// <summary>
        /// Determines whether this instance can delete the object by the specified value.
        /// </summary>
        public override bool CanDelete(object value)
        {
            // The license module is checked first, so when it is inactive nothing is queried and
            // the cast below never runs.
            if (!SolroMex.IsModuleActive(License.LicenseModules.DocumentTypesCreation))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41715), Language.Translate(41716));

                return false;
            }

            // A null value would pass the cast and then fail on docType.Id in the next line.
            XConfigDocumentsTypesBE docType = (XConfigDocumentsTypesBE)value;
            // The result depends on _provider.HasDocuments for the type's Id; when that call
            // reports false, a warning is shown and deletion is not allowed.
            if (!HasDocuments(docType.Id))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33926), Language.Translate(33927));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the document type by its key.
        /// </summary>
        public XConfigDocumentsTypesBE GetDocumentType(string keyId)
        {
            // Looks up by the string key, whereas GetEntity parses to an int and uses the integer
            // overload.
            return docTypeProvider.Get(keyId);
        }

        /// <summary>
        /// Method responsible for validating document type data before saving.
        /// </summary>
        /// <param name="docType"></param>
        /// <param name="isNew"></param>
        /// <param name="forSave"></param>
        /// <returns>error messages</returns>
        internal FunctionResponse ValidateDocType(XConfigDocumentsTypesBE docType, bool isNew, bool forSave)
        {
            // Success starts true and each failing rule sets it false while appending a message.
            // Every rule runs, so one response can carry several errors.
            FunctionResponse response = new FunctionResponse();
            response.Success = true;
            // Needed only for the count of existing documents used by the invoice-type rule at the
            // end.
            SalesDocumentProvider provider = new SalesDocumentProvider();

            // Null and empty keys both fail here.
            if (string.IsNullOrEmpty(docType.KeyId))
            {
                response.ErrorList.Add(Language.Translate(10458)); // A chave é obrigatória
                response.Success = false;
            }

            // Runs only for a non-empty key, so an empty key reports the missing-key error and not
            // this one. \w* allows letters, digits and underscore, so "FT_01" passes and "FT-01"
            // fails.
            if (!string.IsNullOrEmpty(docType.KeyId) && !Regex.IsMatch(docType.KeyId, "^\\w*$"))
            {
                response.ErrorList.Add(Language.Translate(320)); // A chave não é válida
                response.Success = false;
            }

            // Only null or empty fails; a description of spaces passes.
            if (string.IsNullOrEmpty(docType.Description))
            {
                response.ErrorList.Add(Language.Translate(5050)); // A descrição é obrigatória
                response.Success = false;
            }

            // -1 means no emission type was chosen; every other value passes this rule.
            if (docType.PrintSystemType == -1)
            {
                response.ErrorList.Add(Language.Translate(10440)); // O tipo de emissão de documento é obrigatório.
                response.Success = false;
            }

            // Two cases fail: no stock flow chosen (-1), or the value StockFlow.none on a type
            // with DocumentType 3, the stock kind that GetDocumentVisibleFields builds stock
            // columns for. A DocumentType 0 type with StockFlow.none passes.
            if ((docType.StockFlow == -1) || (docType.StockFlow == (int)StockFlow.none && docType.DocumentType == 3))
            {
                response.ErrorList.Add(Language.Translate(10442)); // O movimento de stock é obrigatório.
                response.Success = false;
            }

            // -1 marks an unselected checking-account flow.
            if (docType.CheckingAccountFlow == -1)
            {
                response.ErrorList.Add(Language.Translate(10443)); // O movimento de conta corrente é obrigatório.
                response.Success = false;
            }

            if (docType.CashierFlow == -1)
            {
                response.ErrorList.Add(Language.Translate(10443)); // O movimento da caixa e obrigatório.
                response.Success = false;
            }

            // Zero instances is accepted; only negative counts fail.
            if (docType.Instances < 0)
            {
                response.ErrorList.Add(Language.Translate(33928)); // Número de instâncias inválido.
                response.Success = false;
            }

            // Applies only when editing an existing type during a save and at least one document
            // of that type exists. New types and calls with forSave false skip the database count
            // entirely.
            if (!isNew && forSave && provider.CountDocumentTypes(docType.Id) != 0)
            {
                // Compares against the stored record loaded by KeyId. If the key itself was
                // changed, the lookup uses the new key rather than the stored one.
                if (GetDocumentType(docType.KeyId).InvoiceType != docType.InvoiceType)
                {
                    response.ErrorList.Add(Language.Translate(15063)); // Não é possivel alterar o tipo de fatura
                    response.Success = false;
                }
            }

            // Callers check Success and, when it is false, read the collected messages through
            // GetErrorMessage, as Save does.
            return response;
        }

        /// <summary>
        /// Check if has documents
        /// </summary>
        /// <returns></returns>
        public bool HasDocuments(int natureId)
        {
            // Takes the document type's Id despite the parameter name, as CanDelete passes
            // docType.Id.
            return _provider.HasDocuments(natureId);
        }

        /// <summary>
        /// Reference for the last document type index in global vars
        /// </summary>
        /// <returns></returns>
        public int LastDocTypeIndex
        {
            // Gives -1 for an empty list, so a caller walking indexes 0 to LastDocTypeIndex does
            // nothing.
            get { return GlobalVars.GlobalListXConfigDocumentsTypes.Count() - 1; }
        }

        /// <summary>
        /// Get document type by index from global vars
        /// </summary>
        /// <param name="currentIndex"></param>
        /// <returns></returns>
        public XConfigDocumentsTypesBE GetDocTypeFromGlobalVars(int currentIndex)
        {
            // Only the upper bound is checked: an index of Count or above returns null, while a
            // negative index reaches the indexer and throws.
            if (currentIndex < GlobalVars.GlobalListXConfigDocumentsTypes.Count())
            {
                return GlobalVars.GlobalListXConfigDocumentsTypes[currentIndex];
            }

            return null;
        }

        /// <summary>
        /// Get document type index
        /// </summary>
        /// <param name="docType"></param>
        /// <returns></returns>
        public int GetDocTypeIndex(XConfigDocumentsTypesBE docType)
        {
            // Returns -1 when no cached entry has the same Id. Matching is by Id, so a different
            // instance with the same Id still finds the cached position.
            return GlobalVars.GlobalListXConfigDocumentsTypes.FindIndex(x => x.Id == docType.Id);
        }

        /// <summary>
        /// Get document visible fiels by kind
        /// E for stock movement
        /// F and VD for Sales and Invoices
        /// Recibos de cliente (PF) and Recibos de fornecedor (RE)
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public ObservableCollection<Column> GetDocumentVisibleFields(XConfigDocumentsTypesBE document)
        {
            // Stays null for a null document, for DocumentType 2 without InvoiceType "RE" or "PF",
            // and for any other DocumentType value, so callers must handle null.
            ObservableCollection<Column> documentFields = null;

            // Returns before ConfigProvider is touched.
            if (document == null)
                return documentFields;

            // The dispatch uses the numeric DocumentType: 3 takes the stock layout, 0 and 1 the
            // sale layout, and 2 the receipt layout when the invoice type qualifies.
            if (document.DocumentType == 3)
            {
                documentFields = GetStockDocumentFields(document);
            }
            else if (document.DocumentType == 0 || document.DocumentType == 1)
            {
                documentFields = GetSaleDocumentFields(document);
            }
            else if (document.DocumentType == 2)
            {
                // The InvoiceType comparison is exact and case-sensitive.
                if (document.InvoiceType == "RE" || document.InvoiceType == "PF")
                {
                    documentFields = GetReceiptDocumentVisibleFields(document);
                }
            }

            // Load all documents visible fields
            if (documentFields != null && documentFields.Count > 0)
            {
                // Settings are keyed by the document passed in, the same way
                // SaveDocumentVisibleFields builds them, so a layout saved for a type is read back
                // for that same type.
                DocumentFieldSettings documentFieldSettings = new DocumentFieldSettings(document);
                ConfigProvider provider = new ConfigProvider();

                // Update all fields with custom settings
                if (provider.Get(documentFieldSettings))
                {
                    // When no saved settings exist, or they hold no fields, the default Visible,
                    // VisibleIndex and caption values from the builder methods stay unchanged.
                    if (documentFieldSettings.Fields != null && documentFieldSettings.Fields.Count > 0)
                    {
                        // A saved layout is treated as a whitelist. For example, if only
                        // "Description" and "Quantity" were saved, only those two columns end up
                        // visible, with the saved order and captions.
                        foreach (Column item in documentFields)
                        {
                            // Every column is hidden first and only re-shown on a match, so a
                            // column that was added since the layout was saved starts hidden.
                            item.Visible = false;
                            for (int i = 0; i < documentFieldSettings.Fields.Count; i++)
                            {
                                // Only show column if defined on the settings
                                if (documentFieldSettings.Fields[i].FieldName == item.FieldName)
                                {
                                    item.Visible = true;
                                    item.VisibleIndex = documentFieldSettings.Fields[i].VisibleIndex;
                                    item.FieldCaption = documentFieldSettings.Fields[i].FieldCaption;

                                    // Read-only columns keep their built-in Editable and
                                    // EnterKeyFocusable values whatever the saved layout says;
                                    // only visibility, order and caption are taken from it.
                                    if (!item.ReadOnly)
                                    {
                                        item.Editable = documentFieldSettings.Fields[i].Editable;
                                        item.EnterKeyFocusable = documentFieldSettings.Fields[i].EnterKeyFocusable;
                                    }
                                    // Only the first saved entry with a matching FieldName is
                                    // applied; later duplicates are ignored.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return documentFields;
        }

        /// <summary>
        /// Get sale document fields
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public ObservableCollection<Column> GetSaleDocumentFields(XConfigDocumentsTypesBE document)
        {
            // Builds a new collection on every call, so changes made by GetDocumentVisibleFields
            // never leak into later calls.
            ObservableCollection<Column> documentFields = new ObservableCollection<Column>(){
                    new Column("ItemKeyId", Language.Translate(33902), true, null, 0, true, true){ EnterKeyFocusable = true,  Width=100,VisibleIndex=0},
            };

            // When the ItemVariations module is active, the attribute column also gets
            // VisibleIndex 0, the same as ItemKeyId.
            if (SolroMex.IsModuleActive(License.LicenseModules.ItemVariations))
            {
                documentFields.Add(new Column("AttributesHolder", Language.Translate(41717), false, null, 100, true, true){ EnterKeyFocusable = true,  Width = 100, VisibleIndex = 0 });
            }
            // Default visible columns carry VisibleIndex 0 to 6 and define the starting layout.
            // Columns added without a VisibleIndex appear only once a saved layout assigns one.
            documentFields.Add(new Column("Description", Language.Translate(33903), true, new TextCellTemplateAttribute(200), 0, true, true){ EnterKeyFocusable = true,  Width=150,VisibleIndex=1});
            // The quantity template receives this document's DocumentType, cast to EDocumentType.
            documentFields.Add(new Column("Quantity", Language.Translate(33904), true, new QuantityCellTemplateAttribute() { DocumentType = (EDocumentType)document.DocumentType }, 0, true, true){ EnterKeyFocusable = true, Width=50, VisibleIndex=2});
            documentFields.Add(new Column("UnitPrice", Language.Translate(33905), true, new AmountCellTemplateAttribute(true), 0, true, true){ EnterKeyFocusable = true,  Width=100,VisibleIndex=3});
            documentFields.Add(new Column("TotalDiscountPercent", Language.Translate(33906), true, new PercentageCellTemplateAttribute(), 0, true, true){ EnterKeyFocusable = true,  Width = 75, VisibleIndex = 4 });
            documentFields.Add(new Column("DiscountPercent.Percentage1", Language.Translate(33907), false, new PercentageCellTemplateAttribute(), 0, true, true){ EnterKeyFocusable = true,  Width = 75 });
            documentFields.Add(new Column("DiscountPercent.Percentage2", Language.Translate(33908), false, new PercentageCellTemplateAttribute(), 0, true, true){ EnterKeyFocusable = true,  Width = 75 });
            documentFields.Add(new Column("DiscountPercent.Percentage3", Language.Translate(33909), false, new PercentageCellTemplateAttribute(), 0, true, true){ EnterKeyFocusable = true,  Width = 75 });
            documentFields.Add(new Column("DiscountAmount", Language.Translate(33910), false, new AmountCellTemplateAttribute(true), 0, true, true){ EnterKeyFocusable = true,  Width=100});
            documentFields.Add(new Column("DefaultTaxId", Language.Translate(33911), true, new CustomCellTemplateAttribute("cell_taxSelector", false, null), 0, true, true){ EnterKeyFocusable = true,  Width = 75, VisibleIndex = 5 });
            documentFields.Add(new Column("ItemGroup.Id", Language.Translate(33912), false, null, 0, true, false){ EnterKeyFocusable = false,  Width=75});
            documentFields.Add(new Column("TaxPointDate", Language.Translate(33913), false, new DateCellTemplateAttribute(true, false), 0, true, true){ EnterKeyFocusable = false,  Width=100});
            documentFields.Add(new Column("CurrentStock.AvailableQuantity", Language.Translate(33914), false, new QuantityCellTemplateAttribute(), 0, true, false){ EnterKeyFocusable = false,  Width=50});
            documentFields.Add(new Column("CurrentStock.WarehouseLocation", Language.Translate(37869), false, null, 0, true, false){ EnterKeyFocusable = false,  Width=50});
            documentFields.Add(new Column("IsOffer", Language.Translate(33915), false, null, 0, true, false){ EnterKeyFocusable = false,  Width=50});
            documentFields.Add(new Column("UserId", Language.Translate(33916), false, null, 0, true, true){ EnterKeyFocusable = true,  Width=75});
            documentFields.Add(new Column("TotalPrintAmount", Language.Translate(33917), true, new AmountCellTemplateAttribute(), 0, true, false){ EnterKeyFocusable = false,  Width = 100, VisibleIndex = 6 });
            documentFields.Add(new Column("OriginWarehouse", Language.Translate(33918), false, new CustomCellTemplateAttribute("cell_warehouses", false, null), 0, true, true){ EnterKeyFocusable = true, Width=100});

            // The remaining common columns are added for both sale and invoice kinds; the
            // kind-specific ones follow below.
            documentFields.Add(new Column("VolumeCount", Language.Translate(37088), false, new QuantityCellTemplateAttribute { DecimalPlaces = 0 }, 50, true, true) { EnterKeyFocusable = true });
            documentFields.Add(new Column("Observations", Language.Translate(38149), false, new TextCellTemplateAttribute(200), 0, true, true){ EnterKeyFocusable = true, Width=150});
            documentFields.Add(new Column("Item.ThumbId", Language.Translate(34949), false, new ImageTemplateAttribute(typeof(Guid)), 75, true, false) { EnterKeyFocusable = false });
            documentFields.Add(new Column("Item.UnitOfSaleShortName", Language.Translate(41718), false, null, 75, true, false) { EnterKeyFocusable = false });

            // Only DocumentType 1 gets the supplier item key column and an editable item group.
            if (document.DocumentType == 1) // Nas faturas, mostrar o código do artigo de fornecedor (SupplierItemKeyId).
            {
                documentFields.Add(new Column("SupplierItemKeyId", Language.Translate(38357), false, null, 50, true, true) { EnterKeyFocusable = true });
                // FirstOrDefault always finds ItemGroup.Id here because it was added
                // unconditionally above. Clearing ReadOnly also lets a saved layout control
                // Editable and EnterKeyFocusable for it in GetDocumentVisibleFields.
                documentFields.FirstOrDefault(x => x.FieldName == "ItemGroup.Id").ReadOnly = false;
            }

            // Only DocumentType 0 gets the profit value and profit rate columns.
            if (document.DocumentType == 0) // Nas vendas, mostrar o lucro
            {
                documentFields.Add(new Column("ProfitValue", Language.Translate(41719), false, new AmountCellTemplateAttribute(), 50, true, false) { EnterKeyFocusable = false });
                documentFields.Add(new Column("ProfitRate", Language.Translate(41720), false, new PercentageCellTemplateAttribute(), 50, true, false) { EnterKeyFocusable = false });
            }

            // Extra fields
            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey("SalesDocumentDetail"))
            {
                // Extra tables for sales document detail lines; a missing key skips this whole
                // section and leaves only the built-in columns.
                Dictionary<string, ExtraFieldsTable> tables = GlobalVars.GlobalDictionaryExtraTablesByType["SalesDocumentDetail"];

                // A null or empty dictionary adds nothing.
                if (tables != null && tables.Count > 0)
                {
                    // Tables and their fields are sorted with these comparers before columns are
                    // added, so extra columns follow the configured order rather than dictionary
                    // order.
                    ExtraFieldsTableOrderSort tableSort = new ExtraFieldsTableOrderSort();
                    EntityExtraFieldOrderSort fieldSort = new EntityExtraFieldOrderSort();
                    List<ExtraFieldsTable> tablesList = tables.Values.ToList();
                    tablesList.Sort(tableSort);

                    foreach (ExtraFieldsTable extraTable in tablesList)
                    {
                        // A table applies to every document type when AllowedValuesKeys is null,
                        // and otherwise only to types whose KeyId appears in it.
                        if (extraTable.AllowedValuesKeys == null || ((extraTable.AllowedValuesKeys != null && extraTable.AllowedValuesKeys.Contains(document.KeyId))))
                        {
                            // The full table name is the key into
                            // GlobalDictionaryExtraFieldsByTable, while column names below use
                            // extraTable.Name.
                            string tableFullName = extraTable.GetFullTableName();

                            // A table that has no registered fields adds no columns.
                            if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(tableFullName))
                            {
                                Dictionary<string, EntityExtraField> fields = GlobalVars.GlobalDictionaryExtraFieldsByTable[tableFullName];

                                if (fields != null && fields.Count > 0)
                                {
                                    // Order configurable
                                    List<EntityExtraField> fieldList = fields.Values.ToList();
                                    // Each table's fields are ordered separately, after the tables
                                    // themselves.
                                    fieldList.Sort(fieldSort);

                                    foreach (EntityExtraField extraField in fieldList)
                                    {
                                        // Fields without an EntityType get a template chosen by
                                        // their value type. Fields with one get an entity search
                                        // lookup instead.
                                        if (extraField.EntityType == null)
                                        {
                                            // Every extra column is bound as
                                            // "TableName.FieldName". For example, field "Lot" in
                                            // table "Extra" becomes "Extra.Lot", and Description
                                            // is used as the caption.
                                            if (extraField.FieldType == typeof(decimal))
                                            {
                                                documentFields.Add(new Column($"{extraTable.Name}.{extraField.Name}", extraField.Description, false, new QuantityCellTemplateAttribute(), 75, true, true) { EnterKeyFocusable = true });
                                            }
                                            else if (extraField.FieldType == typeof(DateTime))
                                            {
                                                documentFields.Add(new Column($"{extraTable.Name}.{extraField.Name}", extraField.Description, false, new DateCellTemplateAttribute(false, false), 75, true, true) { EnterKeyFocusable = true });
                                            }
                                            else if (extraField.FieldType == typeof(Date))
                                            {
                                                documentFields.Add(new Column($"{extraTable.Name}.{extraField.Name}", extraField.Description, false, new DateCellTemplateAttribute(false, false), 75, true, true) { EnterKeyFocusable = true });
                                            }
                                            else if (extraField.FieldType == typeof(string))
                                            {
                                                // A string field without predefined values stays
                                                // null here, giving a column with no cell template.
                                                CellTemplateAttribute lookUp = null;

                                                // Predefined values become a drop-down list. Only
                                                // the dictionary's values are used; the keys are
                                                // dropped.
                                                if (extraField.Values != null && extraField.Values.Count > 0)
                                                {
                                                    var options = new List<Tuple<string>>();

                                                    foreach (var entry in extraField.Values.Values)
                                                    {
                                                        options.Add(new Tuple<string>(entry));
                                                    }

                                                    // Each option is a one-item tuple, so stored value
                                                    // and displayed text are the same string.
                                                    lookUp = new CustomListCellTemplateAttribute(new ListCellTemplateAttributeParameters<Tuple<string>>(options)
                                                    {
                                                        Value = "Item1", // Item1 == first item from the tuple
                                                        Display = "Item1",
                                                    }, false);
                                                }

                                                // Added whether or not a lookup was built.
                                                documentFields.Add(new Column($"{extraTable.Name}.{extraField.Name}", extraField.Description, false, lookUp, 75, true, true) { EnterKeyFocusable = true });
                                            }
                                            else
                                            {
                                                // Any other field type gets a plain column with no
                                                // template.
                                                documentFields.Add(new Column($"{extraTable.Name}.{extraField.Name}", extraField.Description, false, null, 75, true, true) { EnterKeyFocusable = true });
                                            }
                                        } else
                                        {
                                            // Entity type defined, show list

                                            // Get presenter
                                            var presenter = Services.EntityLookupService.GetService(extraField.EntityType);

                                            // Reads the entity type's own attributes (inherit
                                            // false) to find its key and description fields.
                                            object[] epAttributes = extraField.EntityType.GetCustomAttributes(false);

                                            // Get unique key
                                            UniqueKeyId eUniqueKey = epAttributes.FirstOrDefault(x => x is UniqueKeyId) as UniqueKeyId;

                                            // Get entity description
                                            DescriptionFieldAttribute eDescriptionField = epAttributes.FirstOrDefault(x => x is DescriptionFieldAttribute) as DescriptionFieldAttribute;

                                            // All three pieces are required; if the lookup service
                                            // returns no presenter or either attribute is missing,
                                            // the field silently gets no column.
                                            if (presenter != null && eUniqueKey != null && eDescriptionField != null)
                                            {
                                                // The parameters object is created by reflection
                                                // because its generic argument is the field's
                                                // EntityType, which is only known at run time.
                                                SearchCellTemplateAttributeParameters parameters = Activator.CreateInstance(
                                                    typeof(SearchCellTemplateAttributeParameters<>).MakeGenericType(extraField.EntityType)
                                                ) as SearchCellTemplateAttributeParameters;

                                                parameters.Presenter = presenter;
                                                // Only the first key field is used as the stored
                                                // value, even when the unique key has several
                                                // fields.
                                                parameters.Value = eUniqueKey.KeyFields[0];
                                                parameters.Display = eDescriptionField.FieldName;
                                                CustomSearchCellTemplateAttribute lookUp = new CustomSearchCellTemplateAttribute(parameters, false);

                                                documentFields.Add(new Column($"{extraTable.Name}.{extraField.Name}", extraField.Description, false, lookUp, 75, true, true) { EnterKeyFocusable = true });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return documentFields;
        }

        /// <summary>
        /// Get stock document fields
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        private ObservableCollection<Column> GetStockDocumentFields(XConfigDocumentsTypesBE document)
        {
            // The stock layout has no discount, profit, supplier key, offer or extra-field
            // columns, and its default visible order differs from the sale layout: date 2,
            // available quantity 3, quantity 4, unit price 5.
            ObservableCollection<Column> documentFields = new ObservableCollection<Column>(){
                    new Column("ItemKeyId", Language.Translate(33902), true, null, 0, true, true) { EnterKeyFocusable = true,  Width=100,VisibleIndex=0},
            };

            if (SolroMex.IsModuleActive(License.LicenseModules.ItemVariations))
            {
                documentFields.Add(new Column("AttributesHolder", Language.Translate(41717), false, null, 100, true, true) { EnterKeyFocusable = true,  Width = 100, VisibleIndex = 0 });
            }

            documentFields.Add(new Column("Description", Language.Translate(33903), true, new TextCellTemplateAttribute(200), 0, true, true) { EnterKeyFocusable = true,  Width=150,VisibleIndex=1});
            // The quantity template gets the document's own DocumentType here as well.
            documentFields.Add(new Column("Quantity", Language.Translate(33904), true, new QuantityCellTemplateAttribute() { DocumentType = (EDocumentType)document.DocumentType }, 0, true, true) { EnterKeyFocusable = true, Width=50,VisibleIndex=4});
            documentFields.Add(new Column("UnitPrice", Language.Translate(33905), true, new AmountCellTemplateAttribute(true), 0, true, true) { EnterKeyFocusable = true,  Width=100,VisibleIndex=5});
            documentFields.Add(new Column("DefaultTaxRate", Language.Translate(33911), false, new PercentageCellTemplateAttribute(), 0, true, false) { EnterKeyFocusable = true,  Width = 75 });
            documentFields.Add(new Column("DefaultTaxId", Language.Translate(33911), false, new CustomCellTemplateAttribute("cell_taxSelector", false, null), 0, true, true) { EnterKeyFocusable = true,  Width = 75 });
            documentFields.Add(new Column("ItemGroup.Id", Language.Translate(33919), false, null, 0, true, false) { EnterKeyFocusable = false,  Width=75});
            documentFields.Add(new Column("TaxPointDate", Language.Translate(33920), true, new DateCellTemplateAttribute(true, false), 0, true, true) { EnterKeyFocusable = true,  Width=100, VisibleIndex=2 });
            documentFields.Add(new Column("CurrentStock.AvailableQuantity", Language.Translate(33914), true, new QuantityCellTemplateAttribute(), 0, true, false) { EnterKeyFocusable = false,  Width=50, VisibleIndex=3 });
            documentFields.Add(new Column("UserId", Language.Translate(33916), false, null, 0, true, true) { EnterKeyFocusable = true,  Width=75});
            documentFields.Add(new Column("TotalPrintAmount", Language.Translate(33917), true, new AmountCellTemplateAttribute(), 0, true, false) { EnterKeyFocusable = false,  Width=100, VisibleIndex = 6 });
            documentFields.Add(new Column("OriginWarehouse", Language.Translate(33918), false, new CustomCellTemplateAttribute("cell_warehouses", false, null), 0, true, true) { EnterKeyFocusable = true,  Width=100});

            documentFields.Add(new Column("VolumeCount", Language.Translate(37088), false, new QuantityCellTemplateAttribute { DecimalPlaces = 0 }, 50, true, true) { EnterKeyFocusable = true });
            documentFields.Add(new Column("Observations", Language.Translate(38149), false, new TextCellTemplateAttribute(200), 0, true, true) { EnterKeyFocusable = true,  Width=150});
            documentFields.Add(new Column("Item.UnitOfSaleShortName", Language.Translate(41718), false, null, 75, true, false) { EnterKeyFocusable = false });

            // Returned without the extra-field pass that the sale layout performs.
            return documentFields;
        }

        /// <summary>
        /// Get receipt document visible fields
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        private ObservableCollection<Column> GetReceiptDocumentVisibleFields(XConfigDocumentsTypesBE document)
        {
            // A fixed set of receipt columns that does not depend on the document. The link column
            // combines the related document's type key, series and number, and Total carries
            // VisibleDefault false.
            ObservableCollection<Column> documentFields = new ObservableCollection<Column>(){
                    new Column("MarkedForPayment",                                 "", true, null,                                           0, true, true) { EnterKeyFocusable = true,  Width=40, VisibleIndex=0},
                    new Column("Document.StringIdentifier",                        Language.Translate(33976), true,  new EntityLinkCellTemplateAttribute("Document.Type", DocTypeField.KeyId, "Document.Series", "Document.Number"), 100, true, false) { EnterKeyFocusable = false,  VisibleIndex=1},
                    new Column("ExtraDocReference",                                Language.Translate(33977), true,  null, 0, true, false) { EnterKeyFocusable = true, Editable = false, Width=100, VisibleIndex=2},
                    new Column("CreationDate",                                     Language.Translate(33978), true,  null, 0, true, false) { EnterKeyFocusable = true, Editable = false, Width=100, VisibleIndex=3},
                    new Column("DueDate",                                          Language.Translate(33979), true,  null, 0, true, false) { EnterKeyFocusable = true, Editable = false, Width=100, VisibleIndex=4},
                    new Column("DueDays",                                          Language.Translate(33980), true,  null, 0, true, false) { EnterKeyFocusable = true, Editable = false, Width=50, VisibleIndex=5},
                    new Column("Total",                                            Language.Translate(30262), true,  new AmountCellTemplateAttribute(), 0, true, false) { EnterKeyFocusable = true, Editable = false, Width=100, VisibleIndex=6, VisibleDefault=false},
                    new Column("TotalToPay",                    Language.Translate(35027), true,  new AmountCellTemplateAttribute(), 0, true, false) { EnterKeyFocusable = true, Editable = false, Width=100, VisibleIndex=7},
                    new Column("DueValue",                                         Language.Translate(33981), true,  new AmountCellTemplateAttribute(), 0, true, false) { EnterKeyFocusable = true, Editable = false, Width=100, VisibleIndex=8},
                    new Column("HoldingTaxAmount",                                 Language.Translate(33982), true,  new AmountCellTemplateAttribute(), 0, true, false) { EnterKeyFocusable = true, Editable = false, Width=100, VisibleIndex=9},
                    new Column("PaidAmount",                                       Language.Translate(33983), true, new AmountCellTemplateAttribute(), 0, true, true) { EnterKeyFocusable = true, Width=100, VisibleIndex=10},
            };

            // Every column here has a VisibleIndex from 0 to 10, so the default receipt layout
            // orders all of them.
            return documentFields;
        }

        /// <summary>
        /// Save user visiblefields
        /// </summary>
        /// <param name="document"></param>
        /// <param name="visibleFields"></param>
        public void SaveDocumentVisibleFields(XConfigDocumentsTypesBE document, List<Column> visibleFields)
        {
            // Keyed by document in the same way as in GetDocumentVisibleFields, which reads this
            // layout back.
            DocumentFieldSettings documentFieldSettings = new DocumentFieldSettings(document);

            // The list passed in is stored as the complete layout; any column left out of it will
            // be hidden when the layout is applied.
            documentFieldSettings.Fields = visibleFields;

            ConfigProvider provider = new ConfigProvider();

            // Save
            provider.Save(documentFieldSettings);
        }

        /// <summary>
        /// Update documents order
        /// </summary>
        /// <param name="documentsOrder"></param>
        public void UpdateDocumentsOrder(List<XConfigDocumentsTypesBE> documentsOrder)
        {
            // Only delegates to the provider; the order of GlobalListXConfigDocumentsTypes is not
            // changed here.
            docTypeProvider.UpdateDocumentsOrder(documentsOrder);
        }

        #endregion

        #region IProvider Implementation

        /// <summary>
        /// Gets the provider key.
        /// </summary>
        public string ProviderKey
        {
            // Stays constant for the instance's lifetime, since it is set once when the field is
            // initialized.
            get { return _providerKey; }
        }

        /// <summary>
        /// Gets the providing types.
        /// </summary>
        public IEnumerable<Type> ProvidingTypes
        {
            // Always the single type set in the field initializer.
            get { return _providingTypes; }
        }

        /// <summary>
        /// Gets or sets the subscribers.
        /// </summary>
        public IList<ISubscriber> Subscribers
        {
            get { return _subscribers; }
            // The cast requires a List<ISubscriber>; any other IList implementation throws
            // InvalidCastException.
            set { _subscribers = (List<ISubscriber>)value; }
        }

        /// <summary>
        /// Notifies the subscribers.
        /// </summary>
        public void Notify(Type notifyingType, object entity, NotifyingAction action)
        {
            // Runs synchronously in list order, so each subscriber's Update finishes before Save
            // or Delete returns.
            foreach (var subscriber in _subscribers)
            {
                // Subscribers that do not list the notifying type are skipped.
                if (subscriber.SubscribingTypes.Contains(notifyingType))
                    subscriber.Update(notifyingType, entity, action);
            }
        }

        /// <summary>
        /// Adds the given subscriber.
        /// </summary>
        public void Attach(ISubscriber subscriber)
        {
            // Duplicates are detected by SubscriberKey, not by reference, so a second object with
            // an existing key is ignored.
            if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
                _subscribers.Add(subscriber);
        }

        /// <summary>
        /// Removes the given subscriber.
        /// </summary>
        public void Detach(ISubscriber subscriber)
        {
            // Removal uses List.Remove equality, unlike Attach's key comparison; a subscriber not
            // in the list is ignored.
            _subscribers.Remove(subscriber);
        }

        #endregion IProvider Implementation
    }
}
