/*
 * Validates and refreshes the extra-table registries linked to the document header and lines,
 * updates the associated vehicle's kilometres, and runs the delete and duplicate commands of a
 * sales document. Line registries are held in two dictionaries keyed by the detail Guid string:
 * `_selectedDetailRelatedExtraTables` holds the table, and `_selectedDetailRelatedRegistries`
 * holds the chosen registry. The validators write the parsed registry rows back into the second
 * dictionary, and `UpdateExtraTablesValues` later reads them from there. Deletion runs an ordered
 * chain of checks and user confirmations, and any one of them can abort it. When the command id is
 * "deleteDuplicate", a clone is taken before deleting. The deleted or duplicated document then
 * seeds a new document through `InitializeNewDocument`.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using RalnoRa.GC.Core.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Framework.Extensions;
using RalnoRa.Presenter;
using static RalnoRa.Utils.Extensions;
using RalnoRa.GC.Reports;
using System.Windows.Forms;
using RalnoRa.License;
using RalnoRa.Data;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        /// <summary>
        /// Checks the registry id chosen for the current line against its related extra table. When
        /// a matching row is found, it parses that row into an `ExtraFieldsRegistry` and stores it
        /// under the line's Guid, so later validation and value refreshes see the full registry.
        /// </summary>
        private FunctionResponse ValidateDetailRelatedExtraTableValue()
        {
            FunctionResponse result = new FunctionResponse { Success = true };

            // When no registry id is selected (0) or the current detail is not in the document,
            // the method goes to the else branch. Success becomes false there but no error text is
            // added.
            if (_selectedDetailRegistryId != 0 && _presenter.CurrentDocument.Details.Contains(CurrentDetail))
            {
                // The presenter is taken only when a related extra table is selected. If it stays
                // null, error 33862 is added with `CanShowErrorMessage` set.
                Framework.PresenterBase extraFieldsRegistryPresenter = null;
                if (_selectedDetailRelatedExtraTable != null)
                    extraFieldsRegistryPresenter = DetailExtraFieldsRegistryPresenter;

                if (extraFieldsRegistryPresenter == null)
                {
                    result.ErrorList.Add(Language.Translate(33862));
                    result.Success = false;
                    result.CanShowErrorMessage = true;
                }
                else if (extraFieldsRegistryPresenter is ExtraFieldsRegistryPresenter presenter)
                {
                    object entity;
                    Type entityType = null;

                    // If `GetEntity` returns false, no check runs and the result keeps Success
                    // true.
                    if (presenter.GetEntity(out entity, out entityType))
                    {
                        if (entity is XDfreeBE)
                        {
                            // For XDfree entities the entity type name is used as the table name,
                            // and only the record's existence is checked. This branch does not
                            // update the registry dictionary.
                            if (new XDfreePresenter(entityType.Name).GetXDfreeById(_selectedDetailRegistryId) == null)
                            {
                                result.ErrorList.Add(Language.Translate(38704) + _selectedDetailRelatedExtraTable.Description + ".");
                                result.Success = false;
                            }
                        }
                        else
                        {
                            // `keyValues` stays null when no entity was returned, and `GetValues`
                            // then receives the key names without values.
                            string[] keyFields = entityType.GetKeys().ToArray();
                            object[] keyValues = null;

                            if (entity != null)
                                keyValues = entityType.GetKeysValues(entity);

                            DataTable values = presenter.GetValues(keyFields, keyValues);

                            // A null table adds no error and leaves the result unchanged.
                            if (values != null)
                            {
                                bool found = false;

                                foreach (DataRow r in values.Rows)
                                {
                                    // The first column is compared as text with the id. For
                                    // example, an int cell 42 becomes "42" and matches a selected
                                    // id of 42.
                                    if (r[0].ToString() == _selectedDetailRegistryId.ToString())
                                    {
                                        // Column names and the row's item array are passed
                                        // together, so the parse can pair each value with its
                                        // column. The result replaces any registry already stored
                                        // for this line's Guid.
                                        ExtraFieldsRegistry.TryParse(r.Table.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName).ToArray(), r.ItemArray, out ExtraFieldsRegistry registry);
                                        _selectedDetailRelatedRegistries[((DocumentDetail)CurrentDetail).Guid.ToString()] = registry;
                                        found = true;
                                        break;
                                    }
                                }

                                // The message is the translated text 38704 followed by the table
                                // description and a full stop.
                                if (!found)
                                {
                                    result.ErrorList.Add(Language.Translate(38704) + _selectedDetailRelatedExtraTable.Description + ".");
                                    result.Success = false;
                                }
                            }
                        }
                    }
                }
            }
            else
                result.Success = false;

            return result;
        }

        /// <summary>
        /// Revalidates every line that has both a related table and a stored registry. It stops at
        /// the first failure, so the result carries at most one error. Each registry that is found
        /// is re-parsed from the current table row and stored back under its detail Guid.
        /// </summary>
        private FunctionResponse ValidateDetailsRelatedExtraTableAndValue()
        {
            FunctionResponse result = new FunctionResponse { Success = true };

            // Only Guids present in both dictionaries are visited. Registries that are null or
            // have Id 0 are skipped below and count as valid.
            foreach (var kvp in _selectedDetailRelatedExtraTables.Where(x => _selectedDetailRelatedRegistries.ContainsKey(x.Key)))
            {
                ExtraFieldsRegistry registry = _selectedDetailRelatedRegistries[kvp.Key];

                if (registry != null && registry.Id != 0)
                {
                    // XDfree registries are checked only for existence, using the table's
                    // `TypeName` as the XDfree table.
                    if (registry.IsXDfree)
                    {
                        if (new XDfreePresenter(kvp.Value.TypeName).GetXDfreeById(registry.Id) == null)
                        {
                            result.AppendError(GetRelatedExtraTableErrorMessage(kvp.Key, registry, kvp.Value.Description));

                            break;
                        }
                    }
                    else
                    {
                        object entity = null;
                        Type entityType = null;
                        // "ItemBE" tables are keyed by the item on the line with this Guid. A
                        // missing line, a missing item or a null item `KeyId` produces the
                        // line-numbered error and stops the loop.
                        if (kvp.Value.TypeName == "ItemBE")
                        {
                            SalesDocumentDetail detail = _presenter.CurrentDocument.Details.FirstOrDefault(x => ((DocumentDetail)x).Guid.ToString() == kvp.Key);
                            if (detail != null && detail.Item != null && detail.Item.KeyId != null)
                            {
                                entityType = typeof(ItemBE);
                                entity = detail.Item;
                            }
                            else
                            {
                                result.AppendError(GetRelatedExtraTableErrorMessage(kvp.Key, registry, kvp.Value.Description));

                                break;
                            }
                        }
                        else if (kvp.Value.TypeName == "Entity")
                        {
                            // "Entity" tables are keyed by the document's `AccountId`, wrapped in
                            // a new `Entity`. A null `AccountId` fails.
                            if (AccountId != null)
                            {
                                entityType = typeof(Entity);
                                entity = new Entity() { KeyId = AccountId };
                            }
                            else
                            {
                                result.AppendError(GetRelatedExtraTableErrorMessage(kvp.Key, registry, kvp.Value.Description));

                                break;
                            }
                        }

                        // For type names other than "ItemBE" and "Entity", `entity` and
                        // `entityType` are still null when the presenter is built. `GetEntity`
                        // then supplies whatever it resolves.
                        if (result.Success)
                        {
                            // The presenter's table name is derived by `GetFullTableName` from a
                            // temporary `ExtraFieldsTable` whose Name is the description and whose
                            // `TypeName` is the table's type.
                            ExtraFieldsRegistryPresenter presenter = new ExtraFieldsRegistryPresenter(new ExtraFieldsTable() { Name = kvp.Value.Description, TypeName = kvp.Value.TypeName }.GetFullTableName(), entity, entityType);

                            if (presenter.GetEntity(out entity, out entityType))
                            {
                                string[] keyFields = entityType.GetKeys().ToArray();
                                object[] keyValues = entityType.GetKeysValues(entity);

                                DataTable values = presenter.GetValues(keyFields, keyValues);

                                if (values != null)
                                {
                                    bool found = false;

                                    foreach (DataRow r in values.Rows)
                                    {
                                        if (r[0].ToString() == registry.Id.ToString())
                                        {
                                            // `TryParse` overwrites the local registry, and the
                                            // parsed registry replaces the stored entry for this
                                            // Guid.
                                            ExtraFieldsRegistry.TryParse(r.Table.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName).ToArray(), r.ItemArray, out registry);
                                            _selectedDetailRelatedRegistries[kvp.Key] = registry;
                                            found = true;
                                            break;
                                        }
                                    }

                                    // A match moves on to the next line. Otherwise control falls
                                    // through to the not-found error and ends the loop.
                                    if (found)
                                        continue;

                                    result.AppendError(Language.Translate(38704) + kvp.Value.Description + ".");

                                    break;
                                }
                                else
                                {
                                    // A null table of values counts as not found, with the same
                                    // message.
                                    result.AppendError(Language.Translate(38704) + kvp.Value.Description + ".");
                                    break;
                                }
                            }
                            else
                            {
                                // If the presenter cannot resolve its entity, this also counts as
                                // not found.
                                result.AppendError(Language.Translate(38704) + kvp.Value.Description + ".");
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the error text. It defaults to message 47310 with the table name. When the line
        /// with that Guid exists, it uses 47311 with the 1-based line position, the registry id and
        /// the table name; for example, a detail at index 2 gives line "3".
        /// </summary>
        private string GetRelatedExtraTableErrorMessage(string detailGuid, ExtraFieldsRegistry registry, string tableName)
        {
            string errorMessage = Language.Translate(47310, tableName);
            SalesDocumentDetail detail = _presenter.CurrentDocument.Details.FirstOrDefault(x => ((DocumentDetail)x).Guid.ToString() == detailGuid);

            if (detail != null)
            {
                int line = _presenter.CurrentDocument.Details.IndexOf(detail) + 1;
                errorMessage = Language.Translate(47311, line.ToString(), registry.Id.ToString(), tableName);
            }

            return errorMessage;
        }

        /// <summary>
        /// Reloads the header XDfree registry from its table, then updates or saves each header
        /// extra-fields view model. Next it reloads the XDfree registries of the lines, and finally
        /// pushes the reception kilometres to the vehicle.
        /// </summary>
        public void UpdateExtraTablesValues()
        {
            //Extra Fields Transação
            if (_selectedHeaderRelatedRegistry != null && _selectedHeaderRelatedRegistry.IsXDfree && _selectedHeaderRelatedRegistry.Id != 0)
            {
                // `FieldName` is passed as the XDfree table to select from. `Values` is replaced
                // by a new dictionary holding the four base fields, then the entity's custom
                // values. `Add` throws if a custom key repeats one of the four base keys.
                XDfreeBE entity = new XDfreeProvider(_selectedHeaderRelatedRegistry.FieldName).Select(_selectedHeaderRelatedRegistry.Id);
                _selectedHeaderRelatedRegistry.Values = new Dictionary<string, object>()
                {
                    { "TableId", entity.TableId },
                    { "Id", entity.Id },
                    { "KeyId", entity.KeyId },
                    { "Name", entity.Name }
                };

                foreach (var custValue in entity.CustomValues)
                    _selectedHeaderRelatedRegistry.Values.Add(custValue.Key, custValue.Value);
            }

            foreach (ExtraFieldsTable ef in _headerExtraFields.ExtraFieldsTables)
            {
                // Header tables without a view model in `HeaderExtraFields` are skipped.
                if (HeaderExtraFields.ExtraFieldsViewModels.ContainsKey(ef.Name))
                {
                    ExtraFieldsViewModel evm = HeaderExtraFields.ExtraFieldsViewModels[ef.Name];

                    // Extendable view models are notified that their object changed, while all
                    // other view models save their entity directly.
                    if (evm is ExtendableExtraFieldsViewModel)
                        (evm as ExtendableExtraFieldsViewModel).OnExtObjectChanged();
                    else
                        evm.SaveEntity();
                }
            }

            //Extra Fields Linha
            foreach (string detailGuid in _selectedDetailRelatedExtraTables.Where(x => x.Value != null && x.Value.Guid != null && x.Value.Guid.StartsWith("XDfree0")).Select(x => x.Key))
            {
                // Only lines whose related table Guid starts with "XDfree0" reach here. Lines
                // without a stored registry, or with a null registry or Id 0, are left untouched.
                if (_selectedDetailRelatedRegistries.ContainsKey(detailGuid))
                {
                    ExtraFieldsRegistry registry = _selectedDetailRelatedRegistries[detailGuid];

                    if (registry != null && registry.Id != 0)
                    {
                        // The same reload as for the header registry: four base fields, then the
                        // custom values, all from the registry's own table.
                        XDfreeBE entity = new XDfreeProvider(registry.FieldName).Select(registry.Id);
                        registry.Values = new Dictionary<string, object>()
                        {
                            { "TableId", entity.TableId },
                            { "Id", entity.Id },
                            { "KeyId", entity.KeyId },
                            { "Name", entity.Name }
                        };

                        foreach (var custValue in entity.CustomValues)
                            registry.Values.Add(custValue.Key, custValue.Value);
                    }
                }
            }

            // The vehicle kilometres check runs whether or not any registry was reloaded.
            CheckAndUpdateAssociatedVehicleKms();
        }

        /// <summary>
        /// Applies only when the document has an associated vehicle and at least one of the two
        /// reception kilometre keys. The larger of the outgoing and incoming values is written to
        /// the vehicle's "ExtraInfo.Kms", but only when it exceeds the stored value. For example,
        /// out 0, in 12500 and a vehicle at 12000 saves 12500; a vehicle at 13000 is left
        /// unchanged.
        /// </summary>
        private void CheckAndUpdateAssociatedVehicleKms()
        {
            if (HasAssociatedVehicle)
            {
                string outKmsKey = "ReceptionAuto.KmsSaida";
                string inKmsKey = "ReceptionAuto.Kms";
                string vehicleKms = "ExtraInfo.Kms";

                if (Model.CustomValues.Any(x => x.Key == outKmsKey) || Model.CustomValues.Any(x => x.Key == inKmsKey))
                {
                    Vehicle vehicle = SelectedVehicle;

                    if (vehicle != null)
                    {
                        // Conversion failures on non-numeric values and save failures are logged
                        // and swallowed, so the caller carries on.
                        try
                        {
                            decimal outKms = Model.CustomValues.Any(x => x.Key == outKmsKey) ? Convert.ToDecimal(Model.CustomValues[outKmsKey]) : 0;
                            decimal inKms = Model.CustomValues.Any(x => x.Key == inKmsKey) ? Convert.ToDecimal(Model.CustomValues[inKmsKey]) : 0;
                            //Entrega com devolução mais recente, usamos os kms de saída, entrega sem devolução mais recente, os kms de entrada
                            decimal kmsToUpdate = outKms > inKms ? outKms : inKms;

                            // Zero means neither key held a usable value, so nothing is written.
                            if (kmsToUpdate != 0)
                            {
                                decimal vehicleKmValue = 0;

                                // A vehicle without the key is given 0m. The comparison then
                                // starts from 0 and the stored value becomes `kmsToUpdate`.
                                if (vehicle.Data.CustomValues.Any(x => x.Key == vehicleKms))
                                    vehicleKmValue = Convert.ToDecimal(vehicle.Data.CustomValues[vehicleKms]);
                                else
                                    vehicle.Data.CustomValues.Add(vehicleKms, 0m);

                                if (vehicleKmValue < kmsToUpdate)
                                {
                                    vehicle.Data.CustomValues[vehicleKms] = kmsToUpdate;

                                    // The vehicle record is saved only when its kilometres were
                                    // actually raised.
                                    new XDfreeProvider("XDfree01").Save(vehicle.Data, false);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            RalnoRa.Utils.Log.Write(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears `CurrentDetail`, then for each detail extra-fields table that has a view model,
        /// leaves temporary mode and persists the temporary values. It passes whether the document
        /// is new.
        /// </summary>
        private void SaveDetailExtraFields()
        {
            CurrentDetail = null;

            foreach (ExtraFieldsTable ef in _detailExtraFields.ExtraFieldsTables)
            {
                if (DetailExtraFields.ExtraFieldsViewModels.ContainsKey(ef.Name))
                {
                    ExtraFieldsViewModel evm = DetailExtraFields.ExtraFieldsViewModels[ef.Name];

                    evm.DisableTemporaryMode();
                    evm.SaveTemporaryValues(new CommandParameter(""), _presenter.CurrentDocument.IsNew);
                }
            }
        }


        /// <summary>
        /// Runs the delete command as an ordered chain. The presenter's own delete check and the
        /// extensions' validation come first, and each failure shows its errors and stops. Then a
        /// reset for unsaved documents, then the confirmation checks, each of which aborts on a
        /// negative answer. Only after all of these does it clone (for "deleteDuplicate"), delete
        /// and run the post-delete steps.
        /// </summary>
        protected void DeleteDocument(CommandParameter param)
        {
            FunctionResponse response = _presenter.CanDeleteDocument(true);
            if (!response.Success)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(33795), response.GetErrorMessage());
                return;
            }

            response = this._extensionManager.OnValidating(this._presenter.CurrentDocument, true);

            if (!response.Success)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(33795), response.GetErrorMessage());
                return;
            }

            // A new document that is not suspended is never sent to `Delete`. Only its temp
            // tickets and mobile references are reset.
            if (_presenter.CurrentDocument.IsNew && !_presenter.CurrentDocument.IsSuspended)
            {
                PrepareForNewTransaction();
                return;
            }

            if (FailedToCheckOriginalReferences(param))
                return;

            if (FailedToCheckElectronicInvoiceDeletion())
                return;

            if (FailedToCheckForCustomerAwareness())
                return;
            if (FailedToCheckForTaxFreeIssuing())
                return;
            if (FailedToCheckVoucherSpentValue())
                return;

            // The clone is taken before `Delete`, so it reflects the document as it was. It is
            // null unless the command id is "deleteDuplicate".
            ItemTransactionDocument duplicate = PrepareDuplicateDocument(param, CurrentDocument);

            response = this._presenter.Delete();

            // A failed delete with an empty or null error list shows no message.
            if (response.Success)
                PerformPostDeleteOperations(param, duplicate);
            else if (response.ErrorList?.Count > 0)
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(33795), response.GetErrorMessage());
        }
        /// <summary>
        /// Returns true (abort) only when a customer identification number is present and the user
        /// answers No.
        /// </summary>
        private bool FailedToCheckForTaxFreeIssuing()
        {
            return !string.IsNullOrWhiteSpace(CurrentDocument.ExtraInfo.CustomerIdentificationNumber) && MessageDispatcher.Show(Language.Translate(42336), Language.Translate(38795), MessageButton.YesNo, MessageImage.Question) == MessageResult.No;
        }

        private bool FailedToCheckForCustomerAwareness()
        {
            // Asks only when `ClientCountryCode` is 351 and the document has at least one printed
            // copy. Any answer other than Yes aborts, and the dialog defaults to Yes.
            return SolroMex.ClientCountryCode == 351 && ((Document)(_presenter.SalesManager.CurrentDocument)).NumbersCopies > 0 &&
                   MessageDispatcher.Show(Language.Translate(33797), Language.Translate(33798), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) != MessageResult.Yes;
        }

        private bool FailedToCheckElectronicInvoiceDeletion()
        {
            // Prompts only when the electronic invoice module is active, the type is a fiscal sale
            // document, the series `SourceBilling` is 5, the document is not suspended and the
            // current user is an admin. The default answer is No, and No aborts. In every other
            // case it returns false.
            if (SolroMex.IsModuleActive(LicenseModules.ElectronicInvoice) && ((Document)CurrentDocument).TypeEntity.IsFiscalSaleDocument(true))
            {
                if (((Document)CurrentDocument).SeriesEntity?.SourceBilling == 5 &&
                    !CurrentDocument.IsSuspended && SystemSettings.CurrentUser.IsAdmin)
                    return MessageDispatcher.Show(Language.Translate(46088), Language.Translate(33798), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.No;
            }

            return false;
        }

        private bool FailedToCheckOriginalReferences(CommandParameter param)
        {
            // Prompts only for "deleteDuplicate" when at least one reference is not a
            // `YellowPinOperation`. Null references count as zero, and No aborts.
            if (param?.CommandId == "deleteDuplicate" && ((CurrentDocument.DocumentReferences?.Count(x => x.RelationType != DocumentRelationType.YellowPinOperation) ?? 0) > 0))
                return MessageDispatcher.Show(Language.Translate(40595), Language.Translate(40596), MessageButton.YesNo, MessageImage.Information) == MessageResult.No;

            return false;
        }

        private bool FailedToCheckVoucherSpentValue()
        {
            // Prompts only when an issued voucher has been partly spent. Its total and spent
            // values are formatted with the document currency's mask, and No aborts.
            if (CurrentDocument.HasIssuedVoucher && CurrentDocument.IssuedVoucher.SpentValue > 0)
                return MessageDispatcher.Show(Language.Translate(46925, CurrentDocument.IssuedVoucher.TotalValue.ToString(((Document)CurrentDocument).Currency.MaskCurrency(false, true)), CurrentDocument.IssuedVoucher.SpentValue.ToString(((Document)CurrentDocument).Currency.MaskCurrency(false, true))), Language.Translate(33798), MessageButton.YesNo, MessageImage.Information) == MessageResult.No;

            return false;
        }

        /// <summary>
        /// For a saved document, it uploads the document, checks the shipment webservice, notifies
        /// extensions and offers to print. It then starts a new document seeded with the duplicate,
        /// which may be null. If `ValidateLastOsDate` fails, the user chooses between continuing
        /// with a new document and closing the view.
        /// </summary>
        private void PerformPostDeleteOperations(CommandParameter param, ItemTransactionDocument duplicate)
        {
            if (!_presenter.CurrentDocument.IsNew)
            {
                UploadDocumentToBunker();
                CheckShipmentWebservice(_presenter.CurrentDocument);
                _extensionManager.OnDelete(_presenter.CurrentDocument);

                if (MessageDispatcher.Show(print_message, print_message_caption, MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
                    HandlePrintingOptions(_presenter.CurrentDocument, false);
            }

            if (!SalesDocumentPresenter.ValidateLastOsDate())
            {
                if (MessageDispatcher.Show(Language.Translate(33787), string.Empty, MessageButton.YesNo) == MessageResult.Yes)
                {
                    InitializeNewDocument(param, true, duplicate, false, false);
                    return;
                }
                // Reached only when the user declines: the view is asked to close instead of
                // opening a new document.
                RaiseViewClosureRequest(false);
            }
            else
                InitializeNewDocument(param, true, duplicate, false, false);
        }

        /// <summary>
        /// Reinitialises the form only when temp tickets were rebuilt or mobile item references
        /// were cleared. Otherwise the unsaved document is left as it is.
        /// </summary>
        private void PrepareForNewTransaction()
        {
            bool formHasBeenChanged = false;

            if (_presenter.CurrentDocument.HasTempTickets())
            {
                RebuildTempTickets();
                formHasBeenChanged = true;
            }

            if (_presenter.CurrentDocument.HasReferenceType(DocumentRelationType.MobileItemReference))
            {
                _presenter.ClearMobileItemReferences();
                formHasBeenChanged = true;
            }

            if (formHasBeenChanged)
                this.InitializeNewDocument(true);
        }

        /// <summary>
        /// Returns a clone only for "deleteDuplicate". Payment details, the issued voucher and the
        /// AT document code are cleared, so the copy does not carry them.
        /// </summary>
        private static ItemTransactionDocument PrepareDuplicateDocument(CommandParameter param, ItemTransactionDocument currentDocument)
        {
            ItemTransactionDocument duplicate = null;

            if (param?.CommandId == "deleteDuplicate")
            {
                duplicate = currentDocument.Clone(true, true, true);
                duplicate.PaymentDetails = new List<InvoicePaymentDetailsBE>();
                duplicate.IssuedVoucher = null;
                duplicate.ATDocCodeId = string.Empty;
            }

            return duplicate;
        }
        /// <summary>
        /// Duplicates a saved document into a new one; unsaved documents are ignored. Compared with
        /// `PrepareDuplicateDocument`, it passes false as the third `Clone` flag and also clears
        /// `OriginalStock`, `Closed`, the B2B and submitted flags and the MB reference.
        /// </summary>
        private void DuplicateDocument(CommandParameter param)
        {

            ItemTransactionDocument original = _presenter.CurrentDocument;
            if (original.IsNew)
                return;
            bool hasSachetsOnDetails = false;

            //Se tiver artigos do tipo sacos, opção deve ser para copiar tudo menos os sacos
            if (original.Details.Any(x => x.Item.ItemType == (int)ItemType.Advance))
            {
                // Any line whose item is of type `Advance` requires confirmation. No cancels,
                // while Yes marks those lines to be dropped from the copy.
                MessageResult response = MessageDispatcher.Show(Language.Translate(45845), Language.Translate(40596),
                   MessageButton.YesNo, MessageImage.Information);

                if (response == MessageResult.No)
                    return;

                hasSachetsOnDetails = true;
            }

            //Se for um documento proveniente da origem consulta procurar confirmação Aviso #12201
            if (original.DocumentReferences == null || original.DocumentReferences.Where(x => x.RelationType != DocumentRelationType.YellowPinOperation).ToList().Count > 0)
            {
                // Null `DocumentReferences` also triggers this prompt, unlike the delete check,
                // where null counts as no references.
                MessageResult response = MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(40595), RalnoRa.Utils.Localization.Language.Translate(40596), MessageButton.YesNo, MessageImage.Information);

                if (response == MessageResult.No)
                    return;
            }

            ItemTransactionDocument duplicate = original.Clone(true, true, false);
            duplicate.PaymentDetails = new List<InvoicePaymentDetailsBE>();
            duplicate.ATDocCodeId = string.Empty;
            duplicate.IssuedVoucher = null;
            duplicate.OriginalStock = null;
            duplicate.Closed = false;

            // Only non-`Advance` lines are kept, in a new collection.
            if (hasSachetsOnDetails)
                duplicate.Details = new ObservableCollection<SalesDocumentDetail>(duplicate.Details.Where(x => x.Item.ItemType != (int)ItemType.Advance));

            // The copied lines get refreshed cost prices.
            UpdateLastAndAverageCostPrice(duplicate.Details);

            // `ExtraDocReference` is cleared only for invoices.
            if (_presenter.DocumentType == EDocumentType.Invoice)
                duplicate.ExtraDocReference = string.Empty;

            duplicate.ExtraInfo.B2BSent = false;
            // For sales documents, the MB reference and submitted flag are reset. `IsPublicEntity`
            // is recomputed as true exactly when the entity's `HoldingTaxType` is 3.
            SalesDocument dup = duplicate as SalesDocument;
            if (dup != null)
            {
                dup.MBReference = null;
                dup.ExtraInfo.WasSubmitted = false;
                dup.ExtraInfo.IsPublicEntity = dup.Entity.HoldingTaxType == 3;
            }
            // Same ending as after a delete: a failed `ValidateLastOsDate` lets the user either
            // open the new document or close the view.
            if (!SalesDocumentPresenter.ValidateLastOsDate())
            {
                if (MessageDispatcher.Show(Language.Translate(33787), "", MessageButton.YesNo) == MessageResult.Yes)
                {
                    InitializeNewDocument(param, true, duplicate, false, false);
                    return;
                }
                RaiseViewClosureRequest(false);
            }
            else
                InitializeNewDocument(param, true, duplicate, false, false);
        }

        /// <summary>
        /// For each line, sets the last cost price and then the last and average cost price,
        /// through the detail manager.
        /// </summary>
        private void UpdateLastAndAverageCostPrice(ObservableCollection<SalesDocumentDetail> details)
        {
            foreach (SalesDocumentDetail detail in details)
            {
                _presenter.SalesManager.DetailManager.SetLastCostPrice(detail);
                _presenter.SalesManager.DetailManager.SetLastAndAverageCostPrice(detail);
            }
        }

        /// <summary>
        /// A null parameter does nothing. `ExtraData` is replaced by the view id when it is null or
        /// when this view type allows caching.
        /// </summary>
        public void ShowPanelsConfiguration(CommandParameter parameter)
        {
            if (parameter != null)
            {
                if (parameter.ExtraData == null || ViewHelper.AllowsCache(this.GetType()))
                    parameter.ExtraData = base.ViewId;

                MainWindowViewModel.ShowPanelConfiguration(this, parameter.ExtraData);
            }
        }

    }
}
