/*
 * Edits the load and unload place addresses of the current sales document, decides when the
 * address navigation and find commands may run, swaps the two addresses, handles document
 * initialization, and builds the extra-field registry presenters for the header, the detail rows
 * and item extra tables. Shared state is read through _presenter.CurrentDocument, the global list
 * GlobalVars.GlobalListLoadUnloadPlace and the document entity's AddressList.
 * SwapLoadAndUnloadAddress decides which of those lists feeds the load place and which feeds the
 * unload place, and the find and can-execute methods follow the same choice. Each place keeps an
 * Index that is its 1-based position in its source list, with 0 meaning no list position. The two
 * extra-field presenter properties return null on their first read and only build a presenter on
 * later reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Model;
using RalnoRa.Framework;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core;
using RalnoRa.GC.Widgets;
using Newtonsoft.Json;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        /// <summary>
        /// Picks where the unload place comes from. In swap mode it is always the global
        /// load/unload place list. Otherwise it is the global list when the document entity has an
        /// empty Vat, and that entity's own addresses when Vat is set. A null search result leaves
        /// the document untouched.
        /// </summary>
        private void FindCustomerUnLoadPlaceAddress(CommandParameter obj)
        {
            if (_presenter.SalesManager.SwapLoadAndUnloadAddress)
            {
                // In swap mode the unload place is browsed from the global list, so the entity's
                // Vat is not consulted here.
                LoadUnloadPlaceBE findEntity = RalnoRa.GC.Core.Utils.Search.FindEntity<RalnoRa.Entities.LoadUnloadPlaceBE>(new LoadUnloadAddressPresenter(), null, false, false);

                if (findEntity != null)
                {
                    RalnoRa.Entities.ItemTransactionDocument document = _presenter.CurrentDocument;
                    document.UnloadPlace = findEntity.ToAddress();
                    // Index is the 1-based list position, so the third entry (IndexOf 2) gives
                    // Index 3. If IndexOf returns -1 because the entry is absent, Index becomes 0,
                    // the same value as no list position.
                    document.UnloadPlace.Index = GlobalVars.GlobalListLoadUnloadPlace.IndexOf(findEntity) + 1;

                    // A non-blank Line2 is folded into Line1 after a newline, so "Main St" and
                    // "Bldg 4" become "Main St\nBldg 4". Line2 itself is kept unchanged.
                    if (!String.IsNullOrWhiteSpace(document.UnloadPlace.Line2))
                    {
                        document.UnloadPlace.Line1 += "\n" + document.UnloadPlace.Line2;
                    }
                    // Raised after the document has been changed so bound views re-read the model,
                    // the fallback addresses and both countries.
                    RaisePropertyChanged("Model");
                    RaisePropertyChanged("UnloadPlaceNullAddress");
                    RaisePropertyChanged("LoadPlaceNullAddress");
                    RaisePropertyChanged("LoadPlaceCountry");
                    RaisePropertyChanged("UnLoadPlaceCountry");
                }
            }
            else
            {
                // An empty or null Vat on the document entity sends the search to the global place
                // list instead of the entity's own addresses.
                if (string.IsNullOrEmpty(_presenter.SalesManager.CurrentDocument.Entity.Vat))
                {
                    LoadUnloadPlaceBE findEntity = RalnoRa.GC.Core.Utils.Search.FindEntity<RalnoRa.Entities.LoadUnloadPlaceBE>(new LoadUnloadAddressPresenter(), null, false, false);
                    if (findEntity != null)
                    {
                        RalnoRa.Entities.ItemTransactionDocument document = _presenter.CurrentDocument;
                        document.UnloadPlace = findEntity.ToAddress();
                        document.UnloadPlace.Index = GlobalVars.GlobalListLoadUnloadPlace.IndexOf(findEntity) + 1;
                        if (!String.IsNullOrWhiteSpace(document.UnloadPlace.Line2))
                        {
                            document.UnloadPlace.Line1 += "\n" + document.UnloadPlace.Line2;
                        }
                        RaisePropertyChanged("Model");
                        RaisePropertyChanged("UnloadPlaceNullAddress");
                        RaisePropertyChanged("LoadPlaceNullAddress");
                        RaisePropertyChanged("LoadPlaceCountry");
                        RaisePropertyChanged("UnLoadPlaceCountry");
                    }
                }
                else
                {
                    // The address search is scoped to the current document entity through its
                    // KeyId.
                    EntityAddress findEntity = RalnoRa.GC.Core.Utils.Search.FindEntity<EntityAddress>(new EntityAddressPresenter(_presenter.CurrentDocument.Entity.KeyId), null, false, false);
                    if (findEntity != null)
                    {
                        RalnoRa.Entities.ItemTransactionDocument document = _presenter.CurrentDocument;
                        document.UnloadPlace = findEntity.ToAddress();
                        // Here the position is taken in the entity's AddressList, the same list
                        // the up/down predicates count against when Vat is set.
                        document.UnloadPlace.Index = document.Entity.AddressList.IndexOf(findEntity) + 1;
                        if (!String.IsNullOrWhiteSpace(document.UnloadPlace.Line2))
                        {
                            document.UnloadPlace.Line1 += "\n" + document.UnloadPlace.Line2;
                        }
                        RaisePropertyChanged("Model");
                        RaisePropertyChanged("UnloadPlaceNullAddress");
                        RaisePropertyChanged("LoadPlaceNullAddress");
                        RaisePropertyChanged("UnLoadPlaceCountry");
                    }
                }
            }
        }
        /// <summary>
        /// Public form without a command parameter. It always searches entity addresses through a
        /// presenter built with an empty string and two false flags, then stores the result as the
        /// unload place, with its position taken in the current entity's AddressList.
        /// </summary>
        public void FindCustomerUnLoadPlaceAddress()
        {
            EntityAddress findEntity = RalnoRa.GC.Core.Utils.Search.FindEntity<EntityAddress>(new EntityAddressPresenter("", false, false), null, false, false);
            if (findEntity != null)
            {
                RalnoRa.Entities.ItemTransactionDocument document = _presenter.CurrentDocument;
                document.UnloadPlace = findEntity.ToAddress();
                // If the chosen address is not in the current entity's AddressList, IndexOf
                // returns -1 and Index becomes 0.
                document.UnloadPlace.Index = document.Entity.AddressList.IndexOf(findEntity) + 1;
                if (!String.IsNullOrWhiteSpace(document.UnloadPlace.Line2))
                {
                    document.UnloadPlace.Line1 += "\n" + document.UnloadPlace.Line2;
                }
                RaisePropertyChanged("Model");
                RaisePropertyChanged("UnloadPlaceNullAddress");
                RaisePropertyChanged("LoadPlaceNullAddress");
                RaisePropertyChanged("UnLoadPlaceCountry");
            }
        }

        /// <summary>
        /// Up is allowed while Index is below the source list's count, so Index can reach Count but
        /// not go past it. With 3 entries, Index 2 may step up to 3 and Index 3 may not. In swap
        /// mode the load place uses the same source choice that FindCustomerUnLoadPlaceAddress
        /// applies to the unload place outside swap mode.
        /// </summary>
        private bool CanChangeLoadPlaceAddressIdUp(CommandParameter arg)
        {
            if (_presenter.SalesManager.SwapLoadAndUnloadAddress)
            {
                // Global list when Vat is empty and the list exists; otherwise the entity's
                // AddressList.
                if (DocumentEditionEnabled &&
                    string.IsNullOrEmpty(_presenter.SalesManager.CurrentDocument.Entity.Vat) && (GlobalVars.GlobalListLoadUnloadPlace != null))
                    return _presenter.CurrentDocument.LoadPlace.Index < GlobalVars.GlobalListLoadUnloadPlace.Count;
                else if (DocumentEditionEnabled && _presenter.CurrentDocument.Entity.AddressList != null)
                {
                    return _presenter.CurrentDocument.LoadPlace.Index < _presenter.CurrentDocument.Entity.AddressList.Count;
                }
            }
            else
            {
                // Outside swap mode the load place is always counted against the global list.
                if (DocumentEditionEnabled && GlobalVars.GlobalListLoadUnloadPlace != null)
                    return _presenter.CurrentDocument.LoadPlace.Index < GlobalVars.GlobalListLoadUnloadPlace.Count;
            }
            // Reached when editing is disabled or the relevant list is null, so the command stays
            // disabled.
            return false;
        }
        /// <summary>
        /// Mirror of the load-place check. In swap mode the unload place counts against the global
        /// list; otherwise it uses the global list when Vat is empty and the entity's AddressList
        /// when Vat is set.
        /// </summary>
        private bool CanChangeUnLoadPlaceAddressIdUp(CommandParameter arg)
        {
            if (_presenter.SalesManager.SwapLoadAndUnloadAddress)
            {
                if (DocumentEditionEnabled && GlobalVars.GlobalListLoadUnloadPlace != null)
                    return _presenter.CurrentDocument.UnloadPlace.Index < GlobalVars.GlobalListLoadUnloadPlace.Count; 
            }
            else
            {
                if (DocumentEditionEnabled &&
                   string.IsNullOrEmpty(_presenter.SalesManager.CurrentDocument.Entity.Vat) && (GlobalVars.GlobalListLoadUnloadPlace != null))
                    return _presenter.CurrentDocument.UnloadPlace.Index < GlobalVars.GlobalListLoadUnloadPlace.Count;
                else if (DocumentEditionEnabled && _presenter.CurrentDocument.Entity.AddressList != null)
                {
                    return _presenter.CurrentDocument.UnloadPlace.Index < _presenter.CurrentDocument.Entity.AddressList.Count;
                }
            }
            return false;
        }
        /// <summary>
        /// Down needs Index above 0, so 0 is the floor; both branches apply the same rule and only
        /// the editing flag matters.
        /// </summary>
        private bool CanChangeLoadPlaceAddressIdDown(CommandParameter arg)
        {
            if (_presenter.SalesManager.SwapLoadAndUnloadAddress)
            {
                if (DocumentEditionEnabled)
                    return _presenter.CurrentDocument.LoadPlace.Index > 0; 
            }
            else
            {
                if (DocumentEditionEnabled)
                    return _presenter.CurrentDocument.LoadPlace.Index > 0;
            }
            return false;
        }
        /// <summary>
        /// Same floor rule for the unload place: Index 0 disables Down, and Index 1 may step down
        /// to 0.
        /// </summary>
        private bool CanChangeUnLoadPlaceAddressIdDown(CommandParameter arg)
        {
            if (_presenter.SalesManager.SwapLoadAndUnloadAddress)
            {
                if (DocumentEditionEnabled)
                    return _presenter.CurrentDocument.UnloadPlace.Index > 0; 
            }
            else
            {
                if (DocumentEditionEnabled)
                    return _presenter.CurrentDocument.UnloadPlace.Index > 0;
            }
            return false;
        }
        /// <summary>
        /// Find is enabled only when the list the load place would be taken from has at least one
        /// entry. The list is chosen the same way as in CanChangeLoadPlaceAddressIdUp.
        /// </summary>
        private bool CanFindLoadPlaceAddress(CommandParameter arg)
        {
            if (_presenter.SalesManager.SwapLoadAndUnloadAddress)
            {
                if (DocumentEditionEnabled &&
                    string.IsNullOrEmpty(_presenter.SalesManager.CurrentDocument.Entity.Vat) && (GlobalVars.GlobalListLoadUnloadPlace != null))
                    return GlobalVars.GlobalListLoadUnloadPlace.Count > 0;
                else
                {
                    // This branch also runs when editing is disabled, but the leading
                    // DocumentEditionEnabled term then returns false.
                    return (DocumentEditionEnabled && _presenter.CurrentDocument.Entity.AddressList != null && _presenter.CurrentDocument.Entity.AddressList.Count > 0);
                }
            }
            else
            {
                return DocumentEditionEnabled && GlobalVars.GlobalListLoadUnloadPlace != null && GlobalVars.GlobalListLoadUnloadPlace.Count > 0; 
            }
        }
        /// <summary>
        /// Mirror of CanFindLoadPlaceAddress with the roles of the two places exchanged for swap
        /// mode.
        /// </summary>
        private bool CanFindUnLoadPlaceAddress(CommandParameter arg)
        {
            if (_presenter.SalesManager.SwapLoadAndUnloadAddress)
            {
                return DocumentEditionEnabled && GlobalVars.GlobalListLoadUnloadPlace != null && GlobalVars.GlobalListLoadUnloadPlace.Count > 0; 
            }
            else
            {
                if (DocumentEditionEnabled &&
                   string.IsNullOrEmpty(_presenter.SalesManager.CurrentDocument.Entity.Vat) && (GlobalVars.GlobalListLoadUnloadPlace != null))
                    return GlobalVars.GlobalListLoadUnloadPlace.Count > 0;
                else
                {
                    return (DocumentEditionEnabled && _presenter.CurrentDocument.Entity.AddressList != null && _presenter.CurrentDocument.Entity.AddressList.Count > 0);
                }
            }
        }

        /// <summary>
        /// Exchanges the load and unload places using clones of both. Before the exchange, null
        /// fields of the unload clone are filled from UnloadPlaceNullAddress, so the new load place
        /// shows those values instead of nulls. The load clone gets no such filling.
        /// </summary>
        public void SwapLoadUnloadAddress()
        {
            ItemTransactionDocument document = _presenter.CurrentDocument;

            Address LoadPlaceNew = document.LoadPlace.Clone();
            Address UnLoadPlaceNew = document.UnloadPlace.Clone();

            // Line2 is only replaced when Line1 is null, so a set Line1 with a null Line2 keeps
            // its null Line2. If UnloadPlaceNullAddress is null, the ?. operator leaves these
            // fields null.
            if (UnLoadPlaceNew.Line1 == null)
            {
                UnLoadPlaceNew.Line1 = UnloadPlaceNullAddress?.Line1;
                UnLoadPlaceNew.Line2 = UnloadPlaceNullAddress?.Line2;
            }
            if (UnLoadPlaceNew.PostalCode == null)
            {
                UnLoadPlaceNew.PostalCode = UnloadPlaceNullAddress?.PostalCode;
            }
            if (UnLoadPlaceNew.City == null)
            {
                UnLoadPlaceNew.City = UnloadPlaceNullAddress?.City;
            }
            if (UnLoadPlaceNew.StateOrProvince == null)
            {
                UnLoadPlaceNew.StateOrProvince = UnloadPlaceNullAddress?.StateOrProvince;
            }
            if (UnLoadPlaceNew.Country == null)
            {
                UnLoadPlaceNew.Country = UnloadPlaceNullAddress?.Country;
            }

            document.LoadPlace = UnLoadPlaceNew;
            // Both Index values are reset to 0 because the swapped addresses no longer sit at a
            // known position in the list each place is browsed from. Down is disabled and Up
            // starts from the beginning.
            document.LoadPlace.Index = 0;
            document.UnloadPlace = LoadPlaceNew;
            document.UnloadPlace.Index = 0;

            // Only "Model" is raised here, unlike the find methods, which also raise the
            // fallback-address and country properties.
            RaisePropertyChanged("Model");
        }

        /// <summary>
        /// Handles the presenter's initialization event. Existing documents get their type listed,
        /// their edit state refreshed and an empty row opened if they have no details. Every
        /// document then gets extra-field panels (outside POS mode), detail descriptors and
        /// extra-field references, and new documents go through the extension manager's OnCreate.
        /// The event is then re-raised to this view model's own subscribers.
        /// </summary>
        private void _presenter_DocumentInitialized(object sender, DocumentInitializeEventArgs<ItemTransactionDocument> e)
        {
            if (!e.IsNew)
            {
                // FindIndex returns -1 when no listed type has the document's type Id, so an
                // opened document's type is added once and not duplicated on later loads.
                if (_documentsTypesList.FindIndex(x => x.Id == _presenter.CurrentDocument.TypeEntity.Id) < 0)
                {
                    _documentsTypesList.Add(_presenter.CurrentDocument.TypeEntity);
                    RaisePropertyChanged("DocumentTypesList");
                }
                // The editing flag is cleared before CheckModelEdition is called with the document
                // Guid.
                IsBeingEdited = false;
                CheckModelEdition(_presenter.CurrentDocument.Guid);
                // An existing document with no detail rows gets a fresh detail selected, but only
                // while it can be edited.
                if (e.Document.Details.Count == 0 && DocumentEditionEnabled)
                {
                    SelectNewDetail();
                }
            }
            if (!_POSModeActive)
            {
                // Extra-field panels are built only outside POS mode, with false as their
                // argument.
                CreateExtraFieldsPanels(false);  
            }
            PrepareDetailDescriptors();
            LoadDocumentExtraFieldReference();
            if (e.IsNew)
            {
                // OnCreate runs only for new documents, after the extra-field references have been
                // loaded.
                _extensionManager.OnCreate(e.Document);
            }
            RaiseProperties();
            // The null check skips the call when nothing has subscribed to DocumentInitialized.
            if (DocumentInitialized != null)
            {
                DocumentInitialized(this, e);
            }
        }
        #region Command Apply
        /// <summary>
        /// Rows can be deleted whenever the document is editable; a current row is not required
        /// here.
        /// </summary>
        private bool CanDeleteRow(CommandParameter arg)
        {
            return DocumentEditionEnabled;
        }
        #endregion

        #region EventHandler
        /// <summary>
        /// Removes whatever CurrentDetail holds through RemoveDetail.
        /// </summary>
        protected void DeleteCurrentRow(CommandParameter obj)
        {
            RemoveDetail(CurrentDetail);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Command properties from here on only store and return their backing fields; the handlers
        /// and can-execute predicates they wrap are assigned elsewhere.
        /// </summary>
        public DelegateCommand<CommandParameter> EditItem
        {
            get { return _editItem; }
            set { _editItem = value; }
        }
        public DelegateCommand<CommandParameter> AddressIdUp
        {
            get { return _addressIdUp; }
            set { _addressIdUp = value; }
        }
        public DelegateCommand<CommandParameter> AddressIdDown
        {
            get { return _addressIdDown; }
            set { _addressIdDown = value; }
        }
        public DelegateCommand<CommandParameter> FindAddress
        {
            get { return _findAddress; }
            set { _findAddress = value; }
        }
        /// <summary>
        /// Load and unload place commands pair with the CanChangeLoadPlaceAddressIdUp/Down,
        /// CanFind*PlaceAddress and FindCustomerUnLoadPlaceAddress members of this class.
        /// </summary>
        public DelegateCommand<CommandParameter> LoadPlaceAddressIdUp
        {
            get { return _loadPlaceAddressIdUp; }
            set { _loadPlaceAddressIdUp = value; }
        }
        public DelegateCommand<CommandParameter> LoadPlaceAddressIdDown
        {
            get { return _loadPlaceAddressIdDown; }
            set { _loadPlaceAddressIdDown = value; }
        }
        public DelegateCommand<CommandParameter> FindLoadPlaceAddress
        {
            get { return _findLoadPlaceAddress; }
            set { _findLoadPlaceAddress = value; }
        }
        public DelegateCommand<CommandParameter> UnLoadPlaceAddressIdUp
        {
            get { return _unLoadPlaceAddressIdUp; }
            set { _unLoadPlaceAddressIdUp = value; }
        }
        public DelegateCommand<CommandParameter> UnLoadPlaceAddressIdDown
        {
            get { return _unLoadPlaceAddressIdDown; }
            set { _unLoadPlaceAddressIdDown = value; }
        }
        public DelegateCommand<CommandParameter> FindUnLoadPlaceAddress
        {
            get { return _findUnLoadPlaceAddress; }
            set { _findUnLoadPlaceAddress = value; }
        }

        public DelegateCommand<CommandParameter> EditBatchesCommand
        {
            get { return _editBatchesCommand; }
            set { _editBatchesCommand = value; }
        }
        public DelegateCommand<CommandParameter> EditSerialNumbersCommand
        {
            get { return _editSerialNumbersCommand; }
            set { _editSerialNumbersCommand = value; }
        }
        #endregion

        #region ExtraFields

        /// <summary>
        /// Builds a presenter for the selected header extra table. Reading it has a side effect:
        /// the first read only sets _headerPresenter and returns null, and only later reads with a
        /// selected table whose Guid is not "-1" build a presenter. Names starting with "XDfree0"
        /// map to the XDfree01–03 classes. Other tables are described by JSON in the selection's
        /// Data.
        /// </summary>
        public ExtraFieldsRegistryPresenter HeaderExtraFieldsRegistryPresenter
        {
            get
            {
                // The first read only sets _headerPresenter, so the first binding pass gets null.
                if (!_headerPresenter)
                    _headerPresenter = true;
                else if (_selectedHeaderRelatedExtraTable != null && _selectedHeaderRelatedExtraTable.Guid != "-1")
                {
                    // Create the new entity.
                    object entity = null;
                    // Only "XDfree0" names take this path; within it, anything other than
                    // XDfree01, 02 or 03 (case-insensitive) shows an error and yields null.
                    if (_selectedHeaderRelatedExtraTable.TypeName != null && _selectedHeaderRelatedExtraTable.TypeName.StartsWith("XDfree0"))
                    {
                        if (_selectedHeaderRelatedExtraTable.TypeName.Equals("XDfree01", StringComparison.InvariantCultureIgnoreCase))
                        {
                            entity = new XDfree01();
                        }
                        else if (_selectedHeaderRelatedExtraTable.TypeName.Equals("XDfree02", StringComparison.InvariantCultureIgnoreCase))
                        {
                            entity = new XDfree02();
                        }
                        else if (_selectedHeaderRelatedExtraTable.TypeName.Equals("XDfree03", StringComparison.InvariantCultureIgnoreCase))
                        {
                            entity = new XDfree03();
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33860), Language.Translate(33862));
                            return null;
                        }
                        return new ExtraFieldsRegistryPresenter(_selectedHeaderRelatedExtraTable.TypeName, entity, entity.GetType());
                    }
                    else
                    {
                        // Data holds the table definition as JSON; a null result shows an error
                        // and the getter falls through to return null.
                        ExtraFieldsTable extraTable = JsonConvert.DeserializeObject<ExtraFieldsTable>(_selectedHeaderRelatedExtraTable.Data);
                        if (extraTable != null)
                        {
                            // TypeName comes from the selection, not from the JSON, before the
                            // full table name is built.
                            extraTable.TypeName = _selectedHeaderRelatedExtraTable.TypeName;
                            Type type = typeof(Entity);
                            if (entity == null)
                            {
                                // With an account id, the presenter is bound to an Entity whose
                                // KeyId is AccountId. Without one, an error is shown and a
                                // presenter with only the table's Name and no entity or type is
                                // returned.
                                if (!string.IsNullOrEmpty(AccountId))
                                {
                                    entity = new Entity() { KeyId = AccountId };
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33860), Language.Translate(33863));
                                    return new ExtraFieldsRegistryPresenter(extraTable.Name, null, null);
                                }
                            }
                            else
                            {
                                type = entity.GetType();
                                entity = null;
                            }
                            return new ExtraFieldsRegistryPresenter(extraTable.GetFullTableName(), entity, type);
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33860), Language.Translate(33862));
                        }
                    }
                    return null;
                }
                else
                {
                    // Reached when there is no selection or its Guid is "-1"; the flag stays set
                    // and null is returned.
                    _headerPresenter = true;
                }
                return null;
            }
        }

        /// <summary>
        /// Detail counterpart of the header presenter. It also needs a CurrentDetail, uses
        /// _detailPresenter for the first-read behaviour, and matches any "XDfree" prefix. JSON
        /// tables are bound by the simple class name in TypeName: "ItemBE" binds to the current
        /// row's Item, and "Entity" binds to the account. A null TypeName returns null.
        /// </summary>
        public ExtraFieldsRegistryPresenter DetailExtraFieldsRegistryPresenter
        {
            get
            {
                // As with the header, the first read only arms the flag and returns null.
                if (!_detailPresenter)
                    _detailPresenter = true;
                else if (CurrentDetail != null && _selectedDetailRelatedExtraTable != null && !_selectedDetailRelatedExtraTable.Guid.Equals("-1"))
                {
                    object entity = null;

                    if (_selectedDetailRelatedExtraTable.TypeName != null)
                    {
                        if (_selectedDetailRelatedExtraTable.TypeName.StartsWith("XDfree"))
                        {
                            if (_selectedDetailRelatedExtraTable.TypeName.Equals("XDfree01", StringComparison.InvariantCultureIgnoreCase))
                            {
                                entity = new XDfree01();
                            }
                            else if (_selectedDetailRelatedExtraTable.TypeName.Equals("XDfree02", StringComparison.InvariantCultureIgnoreCase))
                            {
                                entity = new XDfree02();
                            }
                            else if (_selectedDetailRelatedExtraTable.TypeName.Equals("XDfree03", StringComparison.InvariantCultureIgnoreCase))
                            {
                                entity = new XDfree03();
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33860), Language.Translate(33862));
                                return null;
                            }
                            return new ExtraFieldsRegistryPresenter(_selectedDetailRelatedExtraTable.TypeName, entity, entity.GetType());
                        }
                        else
                        {
                            ExtraFieldsTable extraTable = JsonConvert.DeserializeObject<ExtraFieldsTable>(_selectedDetailRelatedExtraTable.Data);

                            if (extraTable != null)
                            {
                                extraTable.TypeName = _selectedDetailRelatedExtraTable.TypeName;
                                Type type = null;
                                // typeof(ItemBE).Name is the bare class name "ItemBE", so TypeName
                                // must hold exactly that, with case significant.
                                if (extraTable.TypeName == typeof(ItemBE).Name)
                                {
                                    // The row must already belong to the document and have an item
                                    // key; otherwise an error is shown and entity and type stay
                                    // null.
                                    if (_presenter.CurrentDocument.Details.Contains(CurrentDetail) && !string.IsNullOrEmpty(CurrentDetailItemKeyId))
                                    {
                                        type = typeof(ItemBE);
                                        entity = CurrentDetail.Item;
                                    }
                                    else
                                    {
                                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33860), Language.Translate(38696));
                                    }
                                }
                                else if (extraTable.TypeName == typeof(Entity).Name)
                                {
                                    if (!string.IsNullOrEmpty(AccountId))
                                    {
                                        type = typeof(Entity);
                                        entity = new Entity() { KeyId = AccountId };
                                    }
                                    else
                                    {
                                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33860), Language.Translate(33863));
                                    }
                                }
                                // Every failure inside this branch still returns a presenter, with
                                // null entity and type. The same happens for TypeName values other
                                // than ItemBE and Entity.
                                return new ExtraFieldsRegistryPresenter(extraTable.GetFullTableName(), entity, type);
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33860), Language.Translate(33862));
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Looks up the extra-table record for an item's ExtraTableType and returns true only when
        /// a record is found. XDfree-derived types are searched through an XDfree presenter and
        /// recorded by Id with IsXDfree set. Other tables are queried with the type's key columns
        /// and values and mapped from the result row into an ExtraFieldsRegistry. record is always
        /// assigned, and is null whenever false is returned.
        /// </summary>
        public bool GetExtraTableRecord(ItemBE item, out ExtraFieldsRegistry record)
        {
            ExtraFieldsTable extraTable;
            ExtraFieldsRegistryPresenter registryPresenter = GetExtraTableRegistryPresenter(item, out extraTable);
            record = null;
            if (registryPresenter != null)
            {
                object entity;
                Type type;
                // GetEntity supplies the bound entity and its type; if it reports failure, record
                // stays null and false is returned.
                if (registryPresenter.GetEntity(out entity, out type))
                {
                    // Only types whose direct base is XDfreeBE take this path; deeper subclasses
                    // go to the key-based search.
                    if (type.BaseType.Equals(typeof(XDfreeBE)))
                    {
                        // If it is a XDfree table.
                        XDfreePresenter presenter = new XDfreePresenter(type.Name);
                        XDfreeBE xDfreeCriteria = XDfreeBE.CreateNew(type.Name);
                        // The search starts from a blank criteria object created for that XDfree
                        // type name, with an empty string as its last argument.
                        object foundEntity = RalnoRa.GC.Core.Utils.Search.FindEntity<XDfreeBE>(presenter, xDfreeCriteria, true, string.Empty);

                        if (foundEntity != null)
                        {
                            XDfreeBE foundxDfree = (XDfreeBE)foundEntity;
                            record = new ExtraFieldsRegistry()
                            {
                                Id = foundxDfree.Id,
                                IsXDfree = true,
                                FieldName = type.Name
                            };
                        }
                    }
                    else
                    {
                        // It isn't a XDfree table.
                        string[] keySpaces = type.GetKeys(true).ToArray<string>();

                        // keySpacesValues stays null when the presenter has no entity, so only the
                        // key column names go into the criteria.
                        Object[] keySpacesValues = null;
                        if (entity != null)
                        {
                            keySpacesValues = type.GetKeysValues(entity, true);
                        }

                        object criteria = registryPresenter.GetValues(keySpaces, keySpacesValues);
                        IEnumerable<RalnoRa.Framework.Column> fieldSpaces = registryPresenter.GetColumns(type);
                        // The row found is converted by DataRowViewToExtraFieldsRegistry, and the
                        // result is cast to ExtraFieldsRegistry.
                        record = (ExtraFieldsRegistry)RalnoRa.GC.Core.Utils.Search.GetRegistry(criteria, typeof(ExtraFieldsRegistry), fieldSpaces, new DataRowViewToExtraFieldsRegistry());
                        if (record != null)
                        {
                            // extraTable is only filled on the non-XDfree path of
                            // GetExtraTableRegistryPresenter, which is the path that reaches this
                            // line.
                            record.FieldName = extraTable.Name;
                        }
                    }
                }
                return record != null ? true : false;
            }
            return false;
        }

        /// <summary>
        /// Get ExtraFieldsRegistryPresenter of the table specified in Item.ExtraTableType property.
        /// </summary>
        /// <param name="Item">Item related to the extra table to search.</param>
        /// <param name="extraTable">out ExtraFieldsTable, the last extra table read from the settings.</param>
        /// <returns>presenter of the table associated with the item, or null if there is none</returns>
        private ExtraFieldsRegistryPresenter GetExtraTableRegistryPresenter(ItemBE Item, out ExtraFieldsTable extraTable)
        {
            object entity = null;
            extraTable = null;
            // ExtraTableType must not be null here, because StartsWith is called on it. The prefix
            // test ignores case, so "xdfree02" also maps to XDfree02.
            if (Item.ExtraTableType.StartsWith("XDfree", StringComparison.InvariantCultureIgnoreCase))
            {
                if (Item.ExtraTableType.Equals("XDfree01", StringComparison.InvariantCultureIgnoreCase))
                {
                    entity = new XDfree01();
                }
                else if (Item.ExtraTableType.Equals("XDfree02", StringComparison.InvariantCultureIgnoreCase))
                {
                    entity = new XDfree02();
                }
                else if (Item.ExtraTableType.Equals("XDfree03", StringComparison.InvariantCultureIgnoreCase))
                {
                    entity = new XDfree03();
                }
                else
                {
                    // An XDfree-prefixed name other than 01, 02 or 03 gives no presenter.
                    return null;
                }
                return new ExtraFieldsRegistryPresenter(Item.ExtraTableType, entity, entity.GetType());
            }
            else
            {
                // Walks the detail table settings and deserializes each non-empty Data. The first
                // table whose "TypeName.Name" matches ExtraTableType, ignoring case, wins; for
                // example, TypeName "ItemBE" with Name "Extra1" matches "itembe.extra1". If
                // nothing matches, the out value holds the last table read.
                foreach (ExtraTablesAndFieldsSettings ExtraTable in _extraDetailTablesSettings)
                {
                    if (!String.IsNullOrEmpty(ExtraTable.Data))
                    {
                        extraTable = JsonConvert.DeserializeObject<ExtraFieldsTable>(ExtraTable.Data);
                        if (extraTable != null && $"{extraTable.TypeName}.{extraTable.Name}".Equals(Item.ExtraTableType, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Type type = null;
                            if (extraTable.TypeName == typeof(ItemBE).Name)
                            {
                                type = typeof(ItemBE);
                                // Item tables are bound to the item passed in, not to the current
                                // detail row.
                                entity = Item;
                            }
                            else if (extraTable.TypeName == typeof(Entity).Name)
                            {
                                if (!string.IsNullOrEmpty(AccountId))
                                {
                                    type = typeof(Entity);
                                    entity = new Entity() { KeyId = AccountId };
                                }
                                else
                                {
                                    // Entity tables need an account id; without one an error is
                                    // shown and null is returned.
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33860), Language.Translate(33863));
                                    return null;
                                }
                            }
                            else
                            {
                                // Table types other than ItemBE and Entity are not supported here,
                                // and the lookup ends with null.
                                return null;
                            }

                            return new ExtraFieldsRegistryPresenter(extraTable.GetFullTableName(), entity, type);
                        }
                    }
                }
            }
            return null;
        }
        #endregion extraFields

        /// <summary>
        /// A new presenter is built on each read. Sales documents whose type has InvoiceType "DI"
        /// or "NR" use the document type's DefaultEntityType; other sales documents use customers.
        /// Everything else, including a null _presenter, uses suppliers.
        /// </summary>
        public EntityPresenter AccountPresenter
        {
            get
            {
                //Special case for CreditNoteToCustomer or CreditNoteToSupplier.
                if (_presenter != null && _presenter.DocumentType == EDocumentType.Sales &&
                    (_presenter.CurrentDocument.TypeEntity.InvoiceType.Equals("DI") ||
                    _presenter.CurrentDocument.TypeEntity.InvoiceType.Equals("NR")))
                {
                    return new EntityPresenter(_presenter.CurrentDocument.TypeEntity.DefaultEntityType, true);
                }
                else if (_presenter != null && _presenter.DocumentType == EDocumentType.Sales)
                {
                    return new EntityPresenter(EntityTypes.CUSTOMER, true);
                }
                else
                {
                    return new EntityPresenter(EntityTypes.SUPPLIER, true);
                }
            }
        }

        /// <summary>
        /// Unlike AccountPresenter, this is built without the second true argument and always for
        /// customers.
        /// </summary>
        public EntityPresenter CustomerPresenter
        {
            get
            {
                return new EntityPresenter(EntityTypes.CUSTOMER);
            }
        }

        /// <summary>
        /// Each read returns a new ItemPresenter, so callers do not share its state.
        /// </summary>
        public ItemPresenter ItemPresenter
        {
            get
            {
                return new ItemPresenter();
            }
        }
        /// <summary>
        /// Returns the single stored _userPresenter instead of building a new one.
        /// </summary>
        public UserPresenter UserPresenter
        {
            get 
            {
                return _userPresenter;
            }
        }

        public DelegateCommand<CommandParameter> DeleteRow
        {
            get
            {
                return _deleteRow;
            }
            set
            {
                _deleteRow = value;
            }
        }

        /// <summary>
        /// Shown only on sales documents when the global configuration's BusinessArea is 1 or 2.
        /// </summary>
        public bool ShowAutoSelectButton
        {
            get
            {
                return _presenter.DocumentType == EDocumentType.Sales && (GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea == 1 || GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea == 2);
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so editing needs a current detail that is either new
        /// with no item key, or not new with an item key. A new row that already has an item, or a
        /// saved row without one, returns false.
        /// </summary>
        private bool CanEditItem(CommandParameter arg)
        {
            return _presenter.SalesManager.DetailManager.CurrentDetail != null && (_presenter.SalesManager.DetailManager.CurrentDetail.State == DetailStateType.New && String.IsNullOrEmpty(_presenter.SalesManager.DetailManager.CurrentDetail.ItemKeyId) || _presenter.SalesManager.DetailManager.CurrentDetail.State != DetailStateType.New && !String.IsNullOrEmpty(_presenter.SalesManager.DetailManager.CurrentDetail.ItemKeyId));
        }
    }
}
