/*
 * Keeps the link between a sales document and a chosen extra table and registry, for the header
 * and for each detail line, in the CustomValues dictionaries. The link is stored under the
 * DocumentExtraFieldReference type name, with field values under
 * "ExtraTableReferences.<base>.<key>" keys. SetDocumentExtraFieldReference writes the view model's
 * current selections into the document, and LoadDocumentExtraFieldReference reads them back into
 * the selection fields and the per-detail dictionaries keyed by detail Guid string.
 * SetDefaultDocumentExtraFieldReference clears all selections. The file also exposes bindable
 * properties over the document's ExtraInfo, and most of them return null, 0 or do nothing unless
 * SalesManager.IsSale is true and CurrentDocument is a SalesDocument.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        /// <summary>
        /// Copies the header selection and then each detail's selection into the matching
        /// CustomValues, either as a filled reference plus its field values or, for documents that
        /// are not new, as an empty reference with all old field values removed.
        /// </summary>
        private void SetDocumentExtraFieldReference()
        {
            // Starts as an empty reference (blank table name, registry id 0), which is what gets
            // stored when nothing valid is selected.
            var docRef = new DocumentExtraFieldReference()
            {
                DocGuid = _presenter.CurrentDocument.Guid.ToString(),
                DetailGuid = String.Empty,
                ExtraTableName = String.Empty,
                ExtraFieldRegistryId = 0
            };

            // A header link counts as set only when both a table and a registry are chosen and the
            // registry id is not 0.
            if (_selectedHeaderRelatedExtraTable != null && _selectedHeaderRelatedRegistry != null && _selectedHeaderRelatedRegistry.Id != 0)
            {
                docRef.ExtraTableName = _selectedHeaderRelatedExtraTable.Description;
                docRef.ExtraFieldRegistryId = _selectedHeaderRelatedRegistry.Id;
                docRef.BaseTypeName = _selectedHeaderRelatedExtraTable.TypeName;

                // Upserts the reference under the type name key, so repeated calls replace the
                // entry instead of failing on a duplicate key.
                if (_presenter.CurrentDocument.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                    _presenter.CurrentDocument.CustomValues[typeof(DocumentExtraFieldReference).Name] = docRef;
                else
                    _presenter.CurrentDocument.CustomValues.Add(typeof(DocumentExtraFieldReference).Name, docRef);

                // XDfree registries are keyed by the table's TypeName, others by its Description.
                // For example, Description "Vehicles" and a value key "Plate" give the key
                // "ExtraTableReferences.Vehicles.Plate".
                string BaseTypeName = _selectedHeaderRelatedRegistry.IsXDfree ? docRef.BaseTypeName : docRef.ExtraTableName;

                foreach (var pair in _selectedHeaderRelatedRegistry.Values)
                {
                    var prop = String.Format("ExtraTableReferences.{0}.{1}", BaseTypeName, pair.Key);
                    // Existing keys are updated through the document's indexer, while new keys are
                    // added straight to CustomValues.
                    if (_presenter.CurrentDocument.CustomValues.ContainsKey(prop))
                        _presenter.CurrentDocument[prop] = pair.Value;
                    else
                        _presenter.CurrentDocument.CustomValues.Add(prop, pair.Value);
                }
            }
            else if (!_presenter.CurrentDocument.IsNew)
            {
                // A saved document with no valid header selection gets the empty reference,
                // overwriting any earlier link. A new document gets nothing written.
                if (_presenter.CurrentDocument.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                    _presenter.CurrentDocument.CustomValues[typeof(DocumentExtraFieldReference).Name] = docRef;
                else
                    _presenter.CurrentDocument.CustomValues.Add(typeof(DocumentExtraFieldReference).Name, docRef);

                // The keys are copied with ToList first because removing from the dictionary while
                // enumerating it would throw. Contains matches the text anywhere in a key.
                foreach (var key in _presenter.CurrentDocument.CustomValues.Where(pair => pair.Key.Contains("ExtraTableReferences")).Select(pair => pair.Key).ToList())
                    _presenter.CurrentDocument.CustomValues.Remove(key);
            }

            // Each detail is handled on its own, looked up by its Guid string in the two selection
            // dictionaries filled by LoadDocumentExtraFieldReference or by the selection
            // properties.
            foreach (var detail in _presenter.CurrentDocument.Details)
            {
                ExtraTablesAndFieldsSettings extraTableSettings = null;
                ExtraFieldsRegistry extraFieldRegistry = null;

                // A detail with no entry keeps a null table, which sends it to the clearing branch
                // below when the document is not new.
                if(_selectedDetailRelatedExtraTables.ContainsKey(detail.Guid.ToString()))
                    extraTableSettings = _selectedDetailRelatedExtraTables[detail.Guid.ToString()];

                if(_selectedDetailRelatedRegistries.ContainsKey(detail.Guid.ToString()))
                    extraFieldRegistry = _selectedDetailRelatedRegistries[detail.Guid.ToString()];

                var docDetRef = new DocumentExtraFieldReference()
                {
                    DocGuid = _presenter.CurrentDocument.Guid.ToString(), 
                    DetailGuid = detail.Guid.ToString(), 
                    ExtraTableName = String.Empty, 
                    ExtraFieldRegistryId = 0
                };

                // Besides null checks, a table whose Guid is "-1" or a registry with id 0 counts
                // as no selection.
                if (extraTableSettings != null && extraTableSettings.Guid != "-1" && extraFieldRegistry != null && extraFieldRegistry.Id != 0)
                {
                    docDetRef.ExtraTableName = extraTableSettings.Description;
                    docDetRef.ExtraFieldRegistryId = extraFieldRegistry.Id;
                    docDetRef.BaseTypeName = extraTableSettings.TypeName;

                    if(detail.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                        detail.CustomValues[typeof(DocumentExtraFieldReference).Name] = docDetRef;
                    else
                        detail.CustomValues.Add(typeof(DocumentExtraFieldReference).Name, docDetRef);

                    // Uses the same TypeName-or-Description rule as the header.
                    string BaseTypeName = extraFieldRegistry.IsXDfree ? docDetRef.BaseTypeName : docDetRef.ExtraTableName;

                    // SET REGISTRY ID FIRST
                    var prop = String.Format("ExtraTableReferences.{0}.Id", BaseTypeName);

                    // The registry id is written as "ExtraTableReferences.<base>.Id" before the
                    // value loop, so a value whose key is "Id" would overwrite it.
                    if (detail.CustomValues.ContainsKey(prop))
                        detail[prop] = extraFieldRegistry.Id;
                    else
                        detail.CustomValues.Add(prop, extraFieldRegistry.Id);

                    // SET ALL OTHER PROPERTIES 
                    foreach (var pair in extraFieldRegistry.Values)
                    {
                        // Each registry value goes to its own key under the same base name,
                        // updated through the detail's indexer when present or added otherwise.
                        prop = String.Format("ExtraTableReferences.{0}.{1}", BaseTypeName, pair.Key);
                        if (detail.CustomValues.ContainsKey(prop))
                            detail[prop] = pair.Value;
                        else
                            detail.CustomValues.Add(prop, pair.Value);
                    }
                }
                else if (!_presenter.CurrentDocument.IsNew)
                {
                    // Mirrors the header: a saved document's unlinked detail gets an empty
                    // reference and loses every key containing "ExtraTableReferences".
                    if (detail.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                        detail.CustomValues[typeof(DocumentExtraFieldReference).Name] = docDetRef;
                    else
                        detail.CustomValues.Add(typeof(DocumentExtraFieldReference).Name, docDetRef);

                    // The keys are copied with ToList before removal for the same enumeration
                    // reason as the header.
                    foreach (var key in detail.CustomValues.Where(pair => pair.Key.Contains("ExtraTableReferences")).Select(pair => pair.Key).ToList())
                        detail.CustomValues.Remove(key);
                }
            }
        }

        /// <summary>
        /// Rebuilds the header and detail selections from the references stored in CustomValues,
        /// then syncs the selection shown for CurrentDetail.
        /// </summary>
        private void LoadDocumentExtraFieldReference()
        {
            // No stored reference, or a null one, clears the header table selection.
            if (_presenter.CurrentDocument.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
            {
                var docRef = (DocumentExtraFieldReference)_presenter.CurrentDocument.CustomValues[typeof(DocumentExtraFieldReference).Name];

                if (docRef != null)
                {
                    // Matches the header table by Description against the stored ExtraTableName.
                    // No match yields null.
                    this.SelectedHeaderRelatedExtraTable = _extraHeaderTablesSettings.FirstOrDefault(x => x.Description.Equals(docRef.ExtraTableName));

                    // Names starting with "XDfree0" rebuild a registry from the reference alone
                    // (its id and the base name as FieldName). Others use the registry object
                    // stored under the ExtraFieldsRegistry type name. If neither applies,
                    // SelectedHeaderRelatedRegistry keeps its previous value.
                    if (docRef.BaseTypeName != null && docRef.BaseTypeName.StartsWith("XDfree0"))
                    {
                        this.SelectedHeaderRelatedRegistry = new ExtraFieldsRegistry
                        {
                            Id = docRef.ExtraFieldRegistryId,
                            IsXDfree = true,
                            FieldName = docRef.BaseTypeName
                        };
                    }
                    else if (_presenter.CurrentDocument.CustomValues.ContainsKey(typeof(ExtraFieldsRegistry).Name))
                        this.SelectedHeaderRelatedRegistry = (ExtraFieldsRegistry)_presenter.CurrentDocument.CustomValues[typeof(ExtraFieldsRegistry).Name];
                }
                else
                    SelectedHeaderRelatedExtraTable = null;
            }
            else
                SelectedHeaderRelatedExtraTable = null;
            
            // Both dictionaries are replaced, so entries from a previously loaded document do not
            // carry over.
            _selectedDetailRelatedRegistries = new Dictionary<string, ExtraFieldsRegistry>();
            _selectedDetailRelatedExtraTables = new Dictionary<string, ExtraTablesAndFieldsSettings>();

            foreach (var detail in _presenter.CurrentDocument.Details)
            {
                if (detail.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                {
                    var docRef = (DocumentExtraFieldReference)detail.CustomValues[typeof(DocumentExtraFieldReference).Name];

                    if (docRef != null)
                    {
                        // A detail whose stored name matches no detail table still gets an entry,
                        // holding null.
                        if(_selectedDetailRelatedExtraTables.ContainsKey(detail.Guid.ToString()))
                            _selectedDetailRelatedExtraTables[detail.Guid.ToString()] = _extraDetailTablesSettings.FirstOrDefault(x => x.Description.Equals(docRef.ExtraTableName));
                        else
                            _selectedDetailRelatedExtraTables.Add(detail.Guid.ToString(), _extraDetailTablesSettings.FirstOrDefault(x => x.Description.Equals(docRef.ExtraTableName)));

                        // Same XDfree rule as the header, applied per detail and stored under the
                        // detail's Guid string.
                        if (docRef.BaseTypeName != null && docRef.BaseTypeName.StartsWith("XDfree0"))
                        {
                            var value = new ExtraFieldsRegistry
                            {
                                Id = docRef.ExtraFieldRegistryId,
                                IsXDfree = true,
                                FieldName = docRef.BaseTypeName
                            };

                            if (value != null)
                            {
                                if (_selectedDetailRelatedRegistries.ContainsKey(detail.Guid.ToString()))
                                    _selectedDetailRelatedRegistries[detail.Guid.ToString()] = value;
                                else
                                    _selectedDetailRelatedRegistries.Add(detail.Guid.ToString(), value);
                            }
                        }
                        else if (detail.CustomValues.ContainsKey(typeof(ExtraFieldsRegistry).Name))
                        {

                            // Non-XDfree details take the registry object saved on the detail
                            // itself, and a null one is not stored.
                            var value = (ExtraFieldsRegistry)detail.CustomValues[typeof(ExtraFieldsRegistry).Name];

                            if (value != null)
                            {
                                if(_selectedDetailRelatedRegistries.ContainsKey(detail.Guid.ToString()))
                                    _selectedDetailRelatedRegistries[detail.Guid.ToString()] = value;
                                else
                                    _selectedDetailRelatedRegistries.Add(detail.Guid.ToString(), value);
                            }
                        }
                    }
                }
            }
            
            
            // Only the current detail's selection is pushed to the bound properties. Any other
            // detail is read from the dictionaries when needed.
            if (CurrentDetail != null)
            {
                if (_selectedDetailRelatedExtraTables.ContainsKey(CurrentDetail.Guid.ToString()))
                {
                    // Assigns the backing field and raises the change notification itself instead
                    // of going through the SelectedDetailRelatedExtraTable setter, then sets the
                    // registry through its property, or to null when the detail has none.
                    _selectedDetailRelatedExtraTable = _selectedDetailRelatedExtraTables[CurrentDetail.Guid.ToString()];
                    this.RaisePropertyChanged("SelectedDetailRelatedExtraTable");
                    if (_selectedDetailRelatedRegistries.ContainsKey(CurrentDetail.Guid.ToString()))
                        this.SelectedDetailRelatedRegistry = _selectedDetailRelatedRegistries[CurrentDetail.Guid.ToString()];
                    else
                        this.SelectedDetailRelatedRegistry = null;
                }
                else
                    this.SelectedDetailRelatedExtraTable = null;
            }
            else
                this.SelectedDetailRelatedExtraTable = null;
        }

        /// <summary>
        /// Clears the header table, both per-detail dictionaries and the detail table selection.
        /// </summary>
        private void SetDefaultDocumentExtraFieldReference()
        {
            SelectedHeaderRelatedExtraTable = null;
            // New empty dictionaries rather than Clear, so any earlier dictionary references are
            // left untouched.
            _selectedDetailRelatedRegistries = new Dictionary<string, ExtraFieldsRegistry>();
            _selectedDetailRelatedExtraTables = new Dictionary<string, ExtraTablesAndFieldsSettings>();

            SelectedDetailRelatedExtraTable = null;
        }

        /// <summary>
        /// Key id of the invoice entity on a sales document. It returns null when this is not a
        /// sale, the document is not a SalesDocument, or no entity is set.
        /// </summary>
        public string InvoiceEntityKeyId
        {
            get
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;

                    if (doc != null && doc.ExtraInfo.InvoiceEntity != null)
                    {
                        return doc.ExtraInfo.InvoiceEntity.KeyId;
                    }
                }

                return null;
            }
            set
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;

                    // An empty value clears the entity. Only InvoiceEntityName is notified, not
                    // this property.
                    if (string.IsNullOrEmpty(value))
                    {
                        if (doc != null)
                            doc.ExtraInfo.InvoiceEntity = null;
                        this.RaisePropertyChanged("InvoiceEntityName");
                        return;
                    }

                    // Only keys found in GlobalDictionaryEntities are accepted. An unknown key
                    // shows an exclamation message and leaves the current entity unchanged.
                    if (GlobalVars.GlobalDictionaryEntities.ContainsKey(value))
                    {
                        if (doc != null)
                        {
                            doc.ExtraInfo.InvoiceEntity = GlobalVars.GlobalDictionaryEntities[value];
                            this.RaisePropertyChanged("InvoiceEntityName");
                        }
                    }
                    else
                        MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(38728), Language.Translate(38729));
                }
            }
        }

        /// <summary>
        /// Read-only name of the invoice entity, refreshed when the key setter raises its
        /// notification.
        /// </summary>
        public string InvoiceEntityName
        {
            get
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;
                    if (doc != null && doc.ExtraInfo.InvoiceEntity != null)
                    {
                        return doc.ExtraInfo.InvoiceEntity.Name;
                    }
                }

                return null;
            }
        }


        /// <summary>
        /// Trimmed on both read and write. A null value stays null through the null-conditional
        /// operator.
        /// </summary>
        public string CIUSPT_CommitmentCode
        {
            get
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;

                    if (doc != null)
                    {
                       // Returns null for a sales document without a code, and also when this is
                       // not a sale.
                       return doc.ExtraInfo.CommitmentCode?.Trim();
                    }
                }

                return null;
            }
            set
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;

                    if (doc != null)
                    {
                        doc.ExtraInfo.CommitmentCode = value?.Trim();
                    }
                }
            }
        }


        /// <summary>
        /// Follows the same trim-on-read-and-write rule as CIUSPT_CommitmentCode.
        /// </summary>
        public string CIUSPT_ContractDocumentReference
        {
            get
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;

                    if (doc != null)
                    {
                        return doc.ExtraInfo.ContractDocumentReference?.Trim();
                    }
                }

                return null;
            }
            set
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;

                    if (doc != null)
                    {
                        doc.ExtraInfo.ContractDocumentReference = value?.Trim();
                    }
                }
            }
        }

        /// <summary>
        /// True only when the user can view cost prices and the manager is handling a sale.
        /// </summary>
        public bool IsInternalSalesDocument
        {
            get
            {
                if (this.CanViewCostPrice && this._presenter.SalesManager.IsSale)
                {
                    return true;
                }

                return false;
            }
        }

        //Sales/Repair/MCDT
        public bool IsRepairNote
        {
            get
            {
                // True only for an EDocumentType.Sales document whose type entity's InvoiceType
                // equals "NR".
                return this._presenter.DocumentType == EDocumentType.Sales && this._presenter.CurrentDocument.TypeEntity.InvoiceType.Equals("NR");
            }
        }

        //Sales Note / Repair/ MCDT
        public string InsuranceDeductibleItem
        {
            // Key id of the insurance deductible item, or null under the usual non-sale or no-item
            // conditions.
            get
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;
                    if (doc != null && doc.ExtraInfo.InsuranceDedutibleItem != null)
                    {
                        return doc.ExtraInfo.InsuranceDedutibleItem.KeyId;
                    }
                }

                return null;
            }
            set
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;

                    if (doc != null)
                    {
                        // An empty value clears the item and tax, zeroes both amounts and notifies
                        // the name and amount properties.
                        if (string.IsNullOrEmpty(value))
                        {
                            doc.ExtraInfo.InsuranceDedutibleItem = null;
                            doc.ExtraInfo.InsuranceDeductibleAmount = 0;
                            doc.ExtraInfo.InsuranceDeductibleTax = null;
                            doc.ExtraInfo.InsuranceDeductibleNetAmount = 0;
                            this.RaisePropertyChanged("InsuranceDeductibleItemName");
                            this.RaisePropertyChanged("InsuranceDeductibleAmount");
                            return;
                        }

                        // The key must exist in GlobalDictionaryItems and be of
                        // ItemType.InsuranceDeductible. Otherwise an exclamation message is shown
                        // and nothing changes.
                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(value))
                        {
                            ItemBE deductibleItem = GlobalVars.GlobalDictionaryItems[value];

                            if(deductibleItem.ItemType == (int)ItemType.InsuranceDeductible)
                            {
                                // Item data is reloaded only when the key differs, compared
                                // case-insensitively, so entering the same key again keeps an
                                // amount the user has edited.
                                if (doc.ExtraInfo.InsuranceDedutibleItem == null || !doc.ExtraInfo.InsuranceDedutibleItem.KeyId.Equals(deductibleItem.KeyId, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Stores a clone rather than the shared dictionary entry, then
                                    // takes the gross amount from RetailPrice1, the tax from
                                    // GetTaxValue(Tax1) and the net amount from NetPrice1.
                                    doc.ExtraInfo.InsuranceDedutibleItem = deductibleItem.Clone();
                                    doc.ExtraInfo.InsuranceDeductibleAmount = deductibleItem.RetailPrice1;
                                    doc.ExtraInfo.InsuranceDeductibleTax = this._presenter.SalesManager.DetailManager.GetTaxValue(deductibleItem.Tax1);
                                    doc.ExtraInfo.InsuranceDeductibleNetAmount = deductibleItem.NetPrice1;
                                    this.RaisePropertyChanged("InsuranceDeductibleItemName");
                                    this.RaisePropertyChanged("InsuranceDeductibleAmount");
                                }
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(38730), Language.Translate(38731));
                            }
                        }
                        else
                            MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(38730), Language.Translate(38732));
                    }
                }
            }
        }

        //Sales / Repair / MCDT
        public string InsuranceDeductibleItemName
        {
            get
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;

                    if (doc != null && doc.ExtraInfo.InsuranceDedutibleItem != null)
                    {
                        return doc.ExtraInfo.InsuranceDedutibleItem.Description;
                    }
                }

                return null;
            }
        }

        //Sales Note / Repair/ MCDT
        public decimal InsuranceDeductibleAmount
        {
            // Returns 0 when this is not a sale or the document is not a SalesDocument.
            get
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;

                    if (doc != null)
                    {
                        return doc.ExtraInfo.InsuranceDeductibleAmount;
                    }
                }

                return 0;
            }
            set
            {
                if (this._presenter.SalesManager.IsSale)
                {
                    SalesDocument doc = this._presenter.CurrentDocument as SalesDocument;

                    // Edits are ignored until both a deductible item and its tax are set, because
                    // the net amount needs the tax rate.
                    if (doc != null && doc.ExtraInfo.InsuranceDedutibleItem != null && doc.ExtraInfo.InsuranceDeductibleTax != null)
                    {
                        decimal amount = value;
                        decimal packageTaxValue = doc.ExtraInfo.InsuranceDeductibleTax.Tax;

                        doc.ExtraInfo.InsuranceDeductibleAmount = value;
                        // Net equals gross divided by (1 + rate / 100), rounded to the currency's
                        // item decimal places with midpoints away from zero. For example, 50 at
                        // 23% gives 40.650406…, which rounds to 40.65 with 2 places. No change
                        // notification is raised here.
                        doc.ExtraInfo.InsuranceDeductibleNetAmount = Math.Round((decimal)(amount / (1 + (packageTaxValue / 100))), _presenter.CurrentDocument.Currency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                    }
                }
            }
        }
        public bool ExtraTableReferencesVisible
        {
            get
            {
                // Visible when the GC or RESTAURANT license module is active, or when the
                // configured BusinessArea equals 1.
                return SolroMex.IsModuleActive(LicenseModules.GC) || SolroMex.IsModuleActive(LicenseModules.RESTAURANT) || GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea == 1;
            }
        }

        public int SelectedBusinessAccountId
        {
            get
            {
                // Reads 0 while ExtraInfo is null, which matches the Id 0 entry in
                // BusinessAccountsToExtraData.
                return this._presenter.CurrentDocument.ExtraInfo is null ? 0 : this._presenter.CurrentDocument.ExtraInfo.BusinessAccountId;
            }
            set
            {
                // The setter creates ExtraInfo on demand, unlike SelectedDocStatus, which ignores
                // writes when ExtraInfo is null.
                if (this._presenter.CurrentDocument.ExtraInfo is null)
                {
                    this._presenter.CurrentDocument.ExtraInfo = new SalesDocumentExtraInfo();
                }

                this._presenter.CurrentDocument.ExtraInfo.BusinessAccountId = value;
            }
        }

        public ObservableCollection<string> ListDocStatus
        {
            get
            {
                // Built on every read from a newly constructed DocStatus, with an empty string
                // inserted first as the blank choice.
                DocStatus docStatus = new DocStatus();
                docStatus.DocStatusList.Insert(0, "");
                return docStatus.DocStatusList;
            }
        }

        public string SelectedDocStatus
        {
            get
            {
                var doc = this._presenter.CurrentDocument;
                // Falls back to "" so a missing status selects the blank entry of ListDocStatus.
                return (doc != null && doc.ExtraInfo != null && !string.IsNullOrEmpty(doc.ExtraInfo.Status)) ? doc.ExtraInfo.Status : "";
            }
            set
            {
                var doc = this._presenter.CurrentDocument;
                // The setter does nothing when there is no document or no ExtraInfo.
                if (doc != null && doc.ExtraInfo != null)
                {
                    doc.ExtraInfo.Status = value;
                }
            }
        }
        public List<BusinessAccount> BusinessAccountsToExtraData
        {
            get
            {
                // The list starts with a translated placeholder whose Id is 0, standing for no
                // business account.
                List<BusinessAccount> result = new List<BusinessAccount>
                {
                    new BusinessAccount()
                    {
                        Name = Language.Translate(14053),
                        Id = 0
                    }
                };
                // Accounts of Type 1 or 2 are left out. FindAll returns a new list, so the global
                // list is not changed.
                result.AddRange(GlobalVars.GlobalListBusinessAccount.FindAll(x => x.Type != 1 && x.Type != 2));
                return result;
            }
        }

        public bool IsNew
        {
            get
            {
                return this._presenter.CurrentDocument.IsNew;
            }
            // Writes straight through to the document and notifies IsNew.
            set
            {
                this._presenter.CurrentDocument.IsNew = value;
                this.RaisePropertyChanged("IsNew");
            }
        }
    }
}
