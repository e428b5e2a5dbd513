/*
 * Supplies the extra-field setup for a transaction document header and for one of its detail
 * lines. It filters the configured extra-field tables by the document's TypeEntity.KeyId and keeps
 * one editing view model per single-registry table. Each data class holds the full table list and
 * splits it in ProcessExtraTables into single- and multiple-registry lists, ordered by Order. It
 * then creates any missing ExtendableExtraFieldsViewModel entries, keyed by table name. Setting
 * the tables or the document reruns that filtering, so either can be set first. Both classes
 * register with SubscriberManager when built, fold create, update and delete notifications for
 * fields and tables into their lists, and detach in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Extra-field source for one line of a transaction document: the owning document decides which
    /// tables apply, and the current line is the object each view model edits.
    /// </summary>
    public class SalesDocumentDetailExtraFieldsData : BindableBase, IEntityExtraFieldData, ISubscriber, IDisposable
    {
        /// <summary>
        /// A new Guid per instance, returned as ISubscriber.SubscriberKey, so each instance has its
        /// own identity with the subscriber manager.
        /// </summary>
        private readonly string _subscriberKey = Guid.NewGuid().ToString();
        /// <summary>
        /// The notification types this instance asks for; Update acts on these two types and
        /// ignores any other.
        /// </summary>
        private readonly List<Type> _subscribingTypes = new List<Type>() { typeof(EntityExtraField), typeof(ExtraFieldsTable)};
        /// <summary>
        /// One view model per single-registry table, keyed by table Name. ProcessExtraTables only
        /// adds entries, so a table that later drops out keeps its entry and state here.
        /// </summary>
        private Dictionary<string, ExtraFieldsViewModel> _extraFieldsViewModels = new Dictionary<string, ExtraFieldsViewModel>();
        private string _viewId;
        private ExtendableObject _extObj;
        /// <summary>
        /// Fixed at construction; it selects which configured document types GetAllowedValues
        /// offers.
        /// </summary>
        private readonly EDocumentType _docType;
        private SalesDocumentDetail _detail;
        private List<EntityExtraField> _extraFields;
        private List<ExtraFieldsTable> _extraTables;
        private ItemTransactionDocument _salesDocument;
        private List<ExtraFieldsTable> _singleExtraTables;
        private List<ExtraFieldsTable> _multipleExtraTables;
        /// <summary>
        /// Chains with no document and no line, so tables processed before a document is set
        /// include only those without allowed-value keys.
        /// </summary>
        public SalesDocumentDetailExtraFieldsData(EDocumentType docType) : this(docType, null, null)
        {
        }

        public SalesDocumentDetailExtraFieldsData(EDocumentType docType, ItemTransactionDocument salesDocument, SalesDocumentDetail detail)
        {
            // Attaching in the constructor means the instance takes notifications from the start;
            // Dispose is the only place it detaches.
            SubscriberManager.Attach(this);
            _docType = docType;
            _salesDocument = salesDocument;
            _detail = detail;
        }

        public void Dispose()
        {
            SubscriberManager.Detach(this);
        }

        public ItemTransactionDocument SalesDocument
        {
            get { return _salesDocument; }
            set
            {
                // The existing view models of the current tables are reset before refiltering,
                // because which tables apply depends on the new document's type key; a null table
                // list counts as empty here.
                _salesDocument = value;
                foreach (ExtraFieldsTable extraTable in _extraTables ?? new List<ExtraFieldsTable>())
                {
                    if (_extraFieldsViewModels != null && _extraFieldsViewModels.ContainsKey(extraTable.Name))
                    {
                        _extraFieldsViewModels[extraTable.Name].Reset();
                    }
                }
                ProcessExtraTables();
            }
        }

        /// <summary>
        /// Rebinds each current table's view model to the stored line, but only while that line is
        /// still in the document and has an ItemKeyId. Once a line is set, the document and table
        /// list must be set too, and each matching entry must be an ExtendableExtraFieldsViewModel,
        /// or the cast throws InvalidCastException.
        /// </summary>
        public void UpdateModel()
        {
            if (_detail != null && _salesDocument.Details.Contains(_detail))
            {
                if (!String.IsNullOrEmpty(_detail.ItemKeyId))
                {
                    foreach (ExtraFieldsTable extraTable in _extraTables)
                    {
                        if (_extraFieldsViewModels != null && _extraFieldsViewModels.ContainsKey(extraTable.Name))
                        {
                            ((ExtendableExtraFieldsViewModel)_extraFieldsViewModels[extraTable.Name]).ExtObject = _detail;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes edited values from every extendable view model into its bound object. Entries of
        /// any other view model type are skipped by the as-cast rather than failing.
        /// </summary>
        public void UpdateCustomValues()
        {
            foreach (ExtraFieldsViewModel extraFieldsViewModelBase in _extraFieldsViewModels.Values)
            {
                ExtendableExtraFieldsViewModel extendable
                    = extraFieldsViewModelBase as ExtendableExtraFieldsViewModel;
                if (extendable != null)
                {
                    extendable.UpdateObjectValues();
                }
            }
        }

        public SalesDocumentDetail Detail
        {
            get { return _detail; }
            set
            {
                // Without a document the new line is ignored and the old one stays bound, so
                // SalesDocument must be set before Detail.
                if (_salesDocument == null)
                {
                    return;
                }
                // Before the switch, the view models' values are flushed into the outgoing line,
                // again only if that line is still in the document and has an item key. Otherwise
                // edits made on it would stay only in the view models, which are then retargeted
                // to the new line.
                if (_detail != null && _salesDocument.Details.Contains(_detail))
                {
                    if (!String.IsNullOrEmpty(_detail.ItemKeyId))
                    {
                        foreach (ExtraFieldsTable extraTable in _extraTables)
                        {
                            if (_extraFieldsViewModels != null && _extraFieldsViewModels.ContainsKey(extraTable.Name))
                            {
                                ((ExtendableExtraFieldsViewModel)_extraFieldsViewModels[extraTable.Name]).UpdateObjectValues();
                            }
                        }
                    }
                }

                _detail = value;
                // Raised right after the field changes because EntityKeysValues is derived from
                // the line's Guid.
                RaisePropertyChanged("EntityKeysValues");
                foreach (ExtraFieldsTable extraTable in _extraTables)
                {
                    if (_extraFieldsViewModels != null && _extraFieldsViewModels.ContainsKey(extraTable.Name))
                    {
                        ExtendableExtraFieldsViewModel extraFields = (ExtendableExtraFieldsViewModel)_extraFieldsViewModels[extraTable.Name];
                        // A null line leaves every view model bound to the previous line; only a
                        // non-null line retargets them.
                        if (_detail != null)
                        {
                            extraFields.ExtObject = _detail;
                        }
                    }
                }
                // LayoutGroupDescriptionOverride is computed from the line's ItemKeyId, so it
                // changes with the line.
                RaisePropertyChanged("LayoutGroupDescriptionOverride");
            }
        }

        public string ViewId
        {
            get { return _viewId; }
            set
            {
                _viewId = value;
            }
        }

        public Type EntityType
        {
            get { return typeof(SalesDocumentDetail); }
        }

        /// <summary>
        /// Always a one-element array: the line's Guid as text, or Guid.Empty's text while no line
        /// is set.
        /// </summary>
        public string[] EntityKeysValues
        {
            get
            {
                if (_detail == null)
                {
                    return new[] { Guid.Empty.ToString() };
                }
                else
                {
                    return new[] { _detail.Guid.ToString() };
                }
            }
        }

        /// <summary>
        /// Unlike the header class, storing a new list here does not notify the view models.
        /// </summary>
        public List<EntityExtraField> ExtraFields
        {
            get { return _extraFields; }
            set
            {
                _extraFields = value;
            }
        }

        public List<ExtraFieldsTable> ExtraFieldsTables
        {
            get { return _extraTables; }
            set
            {
                // Refilters at once; when the list is non-null, ProcessExtraTables replaces the
                // stored reference with a new sorted copy, so later changes to the passed list are
                // not seen.
                _extraTables = value;
                ProcessExtraTables();
            }
        }

        public List<ExtraFieldsTable> SingleExtraTables
        {
            get { return _singleExtraTables; }
        }

        public List<ExtraFieldsTable> MultipleExtraTables
        {
            get { return _multipleExtraTables; }
        }

        public bool LinkToEntityType
        {
            get { return true; }
        }

        public ExtraFieldRegistryType RegistryType
        {
            get { return ExtraFieldRegistryType.Document; }
        }

        public IEnumerable<object> AllowedPropertyValues
        {
            get { return GetAllowedValues(); }
        }

        /// <summary>
        /// Same effect as assigning ExtraFieldsTables.
        /// </summary>
        public void SetExtraTables(List<ExtraFieldsTable> extraTables)
        {
            _extraTables = extraTables;
            ProcessExtraTables();
        }

        public string EntityTableName
        {
            get { return ""; }
        }

        public Type PropertyType
        {
            get { return typeof(XConfigDocumentsTypesBE); }
        }

        public Type PropertyValueType
        {
            get { return typeof(string); }
        }

        public string PropertyValueMember
        {
            get { return "KeyId"; }
        }

        public string PropertyDisplayMember
        {
            get { return "Description"; }
        }

        public string PropertyPath
        {
            get
            {
                // Dotted path read from the document by Utils.GetValue, both to filter tables and
                // to build CurrentPropertyValue.
                return "TypeEntity.KeyId";
            }
        }

        public virtual Object CurrentPropertyValue
        {
            get
            {
                Object filterValue;
                // The success flag of GetValue is ignored, so the result is whatever GetValue
                // leaves in the out value, also when no document is set.
                Utils.Utils.GetValue(PropertyPath, _salesDocument, out filterValue);
                return filterValue;
            }
        }

        /// <summary>
        /// NotDefined offers every configured document type; any other type offers only entries
        /// whose DocumentType equals the enum's integer value. Each call returns a fresh list.
        /// </summary>
        private IEnumerable<object> GetAllowedValues()
        {
            if (_docType == EDocumentType.NotDefined)
            {
                return new List<object>(GlobalVars.GlobalListXConfigDocumentsTypes);
            }
            else
            {
                return new List<object>(from x in GlobalVars.GlobalListXConfigDocumentsTypes where x.DocumentType == (Int32)_docType select x);
            }
        }

        /// <summary>
        /// Does nothing while the table list is null, leaving earlier single and multiple lists in
        /// place; otherwise it rebuilds both lists from scratch on each call.
        /// </summary>
        private void ProcessExtraTables()
        {
            if (_extraTables != null)
            {
                // OrderBy is a stable sort, so tables with equal Order keep their relative
                // position. The sorted copy replaces _extraTables.
                _extraTables = _extraTables.OrderBy(x => x.Order).ToList();
                _singleExtraTables = new List<ExtraFieldsTable>();
                _multipleExtraTables = new List<ExtraFieldsTable>();
                List<ExtraFieldsTable> tablesToRemove = new List<ExtraFieldsTable>();
                foreach (ExtraFieldsTable extraTable in _extraTables)
                {
                    Boolean toAdd = false;
                    // A table with no allowed keys applies to every document. One with keys
                    // applies only when a document is set, its TypeEntity.KeyId can be read, and
                    // that value is among the keys. Example: keys {A, B} with document key B
                    // includes the table; key C, an unreadable path or no document excludes it.
                    if (extraTable.AllowedValuesKeys != null && extraTable.AllowedValuesKeys.Count > 0)
                    {
                        Object filterValue;
                        if (_salesDocument != null && Utils.Utils.GetValue(PropertyPath, _salesDocument, out filterValue))
                        {
                            if (extraTable.AllowedValuesKeys.Contains(filterValue))
                            {
                                toAdd = true;
                            }
                        }
                    }
                    else
                    {
                        toAdd = true;
                    }
                    if (toAdd)
                    {
                        tablesToRemove.Add(extraTable);
                        // AllowMultipleRegistries decides the list; only single-registry tables
                        // get a view model below.
                        if (extraTable.AllowMultipleRegistries)
                        {
                            _multipleExtraTables.Add(extraTable);
                        }
                        else
                        {
                            _singleExtraTables.Add(extraTable);
                        }
                    }
                }
                // Covers a null dictionary assigned through the ExtraFieldsViewModels setter.
                if (_extraFieldsViewModels == null)
                {
                    _extraFieldsViewModels = new Dictionary<string, ExtraFieldsViewModel>();
                }
                foreach (ExtraFieldsTable extraTable in _singleExtraTables)
                {
                    // Existing entries are kept as they are. Because the key is Name, not Guid,
                    // two tables with the same Name share one view model, and a table re-added
                    // after a notification reuses its old one.
                    if (!_extraFieldsViewModels.ContainsKey(extraTable.Name))
                    {
                        ExtendableExtraFieldsViewModel vm = new ExtendableExtraFieldsViewModel(this, extraTable);
                        _extraFieldsViewModels.Add(extraTable.Name, vm);
                    }
                }
                // Both names are raised on every run with a non-null table list, whether or not
                // the lists changed.
                RaisePropertyChanged("HasDetailExtraTables");
                RaisePropertyChanged("SingleExtraTables");
            }
        }

        public bool AllowPropertyFilter
        {
            get { return true; }
        }

        public string PropertyDescription
        {
            get
            {
                return Language.Translate(33864);
            }
        }

        /// <summary>
        /// Can be replaced from outside. UpdateModel and the Detail setter cast entries straight to
        /// ExtendableExtraFieldsViewModel, so any other entry type makes those calls throw.
        /// </summary>
        public Dictionary<string, ExtraFieldsViewModel> ExtraFieldsViewModels
        {
            get { return _extraFieldsViewModels; }
            set { _extraFieldsViewModels = value; }
        }

        public string LayoutGroupDescriptionOverride
        {
            get
            {
                // Falls back to an empty string when there is no line or no item key.
                if (_detail != null && _detail.ItemKeyId != null)
                {
                    return _detail.ItemKeyId;
                }
                return "";
            }
        }

        public string BaseViewId
        {
            get { return String.Empty; }
        }

        public ExtendableObject ExtObj
        {
            get { return _extObj; }
            private set
            {
                // Raises its own name and a nested path name, so bindings on either form refresh.
                _extObj = value;
                RaisePropertyChanged("ExtObj");
                RaisePropertyChanged("DetailExtraFields.ExtObj");
            }
        }

        string ISubscriber.SubscriberKey
        {
            get { return _subscriberKey; }
        }

        /// <summary>
        /// Folds a notification into the cached lists, then reassigns through the public setter so
        /// bindings, and for tables the filtering, follow the change.
        /// </summary>
        void ISubscriber.Update(Type notifyingType, object entity, NotifyingAction action)
        {
            if (notifyingType == typeof(EntityExtraField))
            {
                EntityExtraField extraField = entity as EntityExtraField;
                // Field notifications are applied only when no current table has a TypeName equal
                // to the field's TableName; a null or non-field entity is ignored. The table and
                // field lists must both be set before a field notification arrives.
                if (extraField != null && _extraTables.FirstOrDefault(x => x.TypeName == extraField.TableName) == null)
                {
                    Boolean changes = true;
                    switch (action)
                    {
                        // Update and Create are handled alike, as an upsert by Guid: the match is
                        // replaced or the field appended, so a repeated Create never duplicates an
                        // entry.
                        case NotifyingAction.Update:
                            int index = _extraFields.FindIndex(x => x.Guid == extraField.Guid);
                            if (index >= 0)
                            {
                                _extraFields[index] = extraField;
                            }
                            else
                            {
                                _extraFields.Add(extraField);
                            }
                            break;
                        case NotifyingAction.Create:
                            int index2 = _extraFields.FindIndex(x => x.Guid == extraField.Guid);
                            if (index2 >= 0)
                            {
                                _extraFields[index2] = extraField;
                            }
                            else
                            {
                                _extraFields.Add(extraField);
                            }
                            break;
                        case NotifyingAction.Delete:
                            // Deleting an unknown Guid changes nothing, but it still counts as a
                            // change and raises the notification.
                            int index3 = _extraFields.FindIndex(x => x.Guid == extraField.Guid);
                            if (index3 >= 0)
                            {
                                _extraFields.RemoveAt(index3);
                            }
                            break;
                        default:
                            // Any other action leaves the lists alone and suppresses the
                            // notification.
                            changes = false;
                            break;
                    }
                    if (changes)
                    {
                        // Here the setter only stores the same list, so the explicit notification
                        // below is what tells bindings.
                        ExtraFields = _extraFields;
                        RaisePropertyChanged("ExtraFields");
                    }
                }
            }
            else if (notifyingType == typeof(ExtraFieldsTable))
            {
                ExtraFieldsTable extraTable = entity as ExtraFieldsTable;
                // Only tables whose TypeName equals the line entity's class name are taken in.
                if (extraTable != null && extraTable.TypeName == typeof(SalesDocumentDetail).Name)
                {
                    Boolean changes = true;
                    switch (action)
                    {
                        case NotifyingAction.Update:
                            int index = _extraTables.FindIndex(x => x.Guid == extraTable.Guid);
                            if (index >= 0)
                            {
                                _extraTables[index] = extraTable;
                            }
                            else
                            {
                                _extraTables.Add(extraTable);
                            }
                            break;
                        case NotifyingAction.Create:
                            int index2 = _extraTables.FindIndex(x => x.Guid == extraTable.Guid);
                            if (index2 >= 0)
                            {
                                _extraTables[index2] = extraTable;
                            }
                            else
                            {
                                _extraTables.Add(extraTable);
                            }
                            break;
                        case NotifyingAction.Delete:
                            int index3 = _extraTables.FindIndex(x => x.Guid == extraTable.Guid);
                            if (index3 >= 0)
                            {
                                _extraTables.RemoveAt(index3);
                            }
                            break;
                        default:
                            changes = false;
                            break;
                    }
                    if (changes)
                    {
                        // Reassigning runs ProcessExtraTables, which re-sorts, refilters and
                        // creates view models for new single tables; a deleted table's view model
                        // stays in the dictionary.
                        ExtraFieldsTables = _extraTables;
                        RaisePropertyChanged("ExtraFieldsTables");
                    }
                }
            }
        }


        IEnumerable<Type> ISubscriber.SubscribingTypes
        {
            // Read by the subscriber manager to decide which notification types reach Update.
            get { return _subscribingTypes; }
        }




    }


    /// <summary>
    /// Extra-field source for a whole transaction document. Its entity type follows the document
    /// type given at construction, and the document is the object exposed through ExtObj.
    /// </summary>
    public class SalesDocumentExtraFieldsData : BindableBase, IEntityExtraFieldData, ISubscriber, IDisposable
    {
        private readonly string _subscriberKey = Guid.NewGuid().ToString();
        private readonly List<Type> _subscribingTypes = new List<Type>() { typeof(EntityExtraField), typeof(ExtraFieldsTable) };
        /// <summary>
        /// Keyed by table Name; ProcessExtraTables only adds entries, never removes them.
        /// </summary>
        private Dictionary<string, ExtraFieldsViewModel> _extraFieldsViewModels = new Dictionary<string, ExtraFieldsViewModel>();
        private readonly EDocumentType _docType;
        private ExtendableObject _extObj;
        private ItemTransactionDocument _document;
        private List<EntityExtraField> _extraFields;
        private List<ExtraFieldsTable> _extraTables;
        private List<ExtraFieldsTable> _singleExtraTables;
        private List<ExtraFieldsTable> _multipleExtraTables;
        /// <summary>
        /// Without a document, only tables lacking allowed-value keys apply until Document is set.
        /// </summary>
        public SalesDocumentExtraFieldsData(EDocumentType docType) : this(docType, null)
        {
        }

        public SalesDocumentExtraFieldsData(EDocumentType docType, ItemTransactionDocument document)
        {
            // Registers for notifications; Dispose detaches and clears the references.
            SubscriberManager.Attach(this);
            _docType = docType;
            _document = document;
        }

        public void Dispose()
        {
            // After detaching, the lists and document are cleared, so those properties return null
            // afterwards. The view model dictionary is kept.
            SubscriberManager.Detach(this);
            _extObj = null;
            _document = null;
            _extraFields = null;
            _extraTables = null;
            _singleExtraTables = null;
            _multipleExtraTables = null;
        }

        public ItemTransactionDocument Document
        {
            get { return _document; }
            set
            {
                // Order matters: the field is set before ExtObj, whose setter runs
                // ProcessExtraTables, so filtering reads the new document's type key.
                _document = value;
                RaisePropertyChanged("Document");
                ExtObj = _document;
            }
        }

        public Type EntityType
        {
            get
            {
                // Sales, Purchase and Stock map to their document classes; any other value,
                // NotDefined included, gives the base ItemTransactionDocument type.
                if (_docType == EDocumentType.Sales)
                {
                    return typeof(SalesDocument);
                }
                else if (_docType == EDocumentType.Purchase)
                {
                    return typeof(PurchaseDocument);
                }
                else if (_docType == EDocumentType.Stock)
                {
                    return typeof(StockDocument);
                }
                else
                {
                    return typeof(ItemTransactionDocument);
                }
            }
        }
        
        public string[] EntityKeysValues
        {
            get
            {
                // Always a one-element array: the document's Guid as text, or Guid.Empty's text
                // without a document.
                if (_document != null)
                {
                    return new[] { _document.Guid.ToString() };
                }
                return new[] { Guid.Empty.ToString() };
            }
        }

        public List<EntityExtraField> ExtraFields
        {
            get { return _extraFields; }
            set
            {
                _extraFields = value;
                // Every existing view model is told the base field list changed, so views built
                // from it can refresh.
                if (_extraFieldsViewModels != null)
                {
                    foreach (KeyValuePair<string, ExtraFieldsViewModel> extraFieldsViewModel in _extraFieldsViewModels)
                    {
                        extraFieldsViewModel.Value.OnBaseExtraFieldsChanged();
                    }
                }
            }
        }

        public List<ExtraFieldsTable> ExtraFieldsTables
        {
            get { return _extraTables; }
            set
            {
                // Refilters at once; a non-null list is replaced by a sorted copy inside
                // ProcessExtraTables.
                _extraTables = value;
                ProcessExtraTables();
            }
        }

        public List<ExtraFieldsTable> SingleExtraTables
        {
            get { return _singleExtraTables; }
        }

        public List<ExtraFieldsTable> MultipleExtraTables
        {
            get { return _multipleExtraTables; }
        }

        public bool LinkToEntityType
        {
            get { return true; }
        }

        public ExtraFieldRegistryType RegistryType
        {
            get { return ExtraFieldRegistryType.Document; }
        }

        public IEnumerable<object> AllowedPropertyValues
        {
            get { return GetAllowedValues(); }
        }

        public string EntityTableName
        {
            get { return ""; }
        }

        public Type PropertyType
        {
            get { return typeof(XConfigDocumentsTypesBE); }
        }

        public Type PropertyValueType
        {
            get { return typeof(string); }
        }

        public string PropertyValueMember
        {
            get { return "KeyId"; }
        }

        public string PropertyDisplayMember
        {
            get { return "Description"; }
        }

        private IEnumerable<object> GetAllowedValues()
        {
            // Always filters by the construction-time type, so NotDefined offers only entries
            // whose DocumentType equals that enum's integer value; the line class offers every
            // entry in that case.
            return new List<object>(from x
                                    in GlobalVars.GlobalListXConfigDocumentsTypes
                                    where x.DocumentType == (Int32)_docType
                                    select x);
        }

        public bool AllowPropertyFilter
        {
            get { return true; }
        }

        public string PropertyDescription
        {
            get
            {
                return Language.Translate(33864);
            }
        }

        public void SetExtraTables(List<ExtraFieldsTable> extraTables)
        {
            // Same effect as assigning ExtraFieldsTables.
            _extraTables = extraTables;
            ProcessExtraTables();
        }

        public string PropertyPath
        {
            get
            {
                return "TypeEntity.KeyId";
            }
        }

        public virtual Object CurrentPropertyValue
        {
            get
            {
                Object filterValue;
                // The success flag is ignored; the out value is returned as GetValue leaves it,
                // also when no document is set.
                Utils.Utils.GetValue(PropertyPath, _document, out filterValue);
                return filterValue;
            }
        }

        public Dictionary<string, ExtraFieldsViewModel> ExtraFieldsViewModels
        {
            get { return _extraFieldsViewModels; }
            // Can be replaced from outside; ProcessExtraTables recreates an empty dictionary if
            // null is assigned.
            set { _extraFieldsViewModels = value; }
        }

        public string BaseViewId
        {
            get { return String.Empty; }
        }

        public ExtendableObject ExtObj
        {
            get { return _extObj; }
            private set
            {
                // After raising both names, the tables are refiltered so the single and multiple
                // lists follow the newly bound document.
                _extObj = value;
                RaisePropertyChanged("ExtObj");
                RaisePropertyChanged("HeaderExtraFields.ExtObj");
                ProcessExtraTables();
            }
        }

        /// <summary>
        /// Same filtering, ordering and split as in the line class, tested against _document; it
        /// runs on every Document change and every table list change.
        /// </summary>
        private void ProcessExtraTables()
        {
            if (_extraTables != null)
            {
                _extraTables = _extraTables.OrderBy(x => x.Order).ToList();
                _singleExtraTables = new List<ExtraFieldsTable>();
                _multipleExtraTables = new List<ExtraFieldsTable>();
                List<ExtraFieldsTable> tablesToRemove = new List<ExtraFieldsTable>();
                foreach (ExtraFieldsTable extraTable in _extraTables)
                {
                    Boolean toAdd = false;
                    // No keys means the table applies to every document. With keys, it applies
                    // only when the document's TypeEntity.KeyId is read and found among them.
                    if (extraTable.AllowedValuesKeys != null && extraTable.AllowedValuesKeys.Count > 0)
                    {
                        Object filterValue;
                        if (_document != null && Utils.Utils.GetValue(PropertyPath, _document, out filterValue))
                        {
                            if (extraTable.AllowedValuesKeys.Contains(filterValue))
                            {
                                toAdd = true;
                            }
                        }
                    }
                    else
                    {
                        toAdd = true;
                    }
                    if (toAdd)
                    {
                        tablesToRemove.Add(extraTable);
                        if (extraTable.AllowMultipleRegistries)
                        {
                            _multipleExtraTables.Add(extraTable);
                        }
                        else
                        {
                            _singleExtraTables.Add(extraTable);
                        }
                    }
                }
                if (_extraFieldsViewModels == null)
                {
                    _extraFieldsViewModels = new Dictionary<string, ExtraFieldsViewModel>();
                }
                foreach (ExtraFieldsTable extraTable in _singleExtraTables)
                {
                    // Missing single tables get a view model keyed by Name; existing ones keep
                    // theirs along with their state.
                    if (!_extraFieldsViewModels.ContainsKey(extraTable.Name))
                    {
                        ExtendableExtraFieldsViewModel vm = new ExtendableExtraFieldsViewModel(this, extraTable);
                        _extraFieldsViewModels.Add(extraTable.Name, vm);
                    }
                }
                RaisePropertyChanged("HasHeaderExtraTables");
                RaisePropertyChanged("SingleExtraTables");
            }
        }

        /// <summary>
        /// Same handling as the line class. Tables are taken in only when TypeName equals the
        /// SalesDocument class name, whatever document type was passed to the constructor.
        /// </summary>
        void ISubscriber.Update(Type notifyingType, object entity, NotifyingAction action)
        {
            if (notifyingType == typeof(EntityExtraField))
            {
                EntityExtraField extraField = entity as EntityExtraField;
                if (extraField != null && _extraTables.FirstOrDefault(x => x.TypeName == extraField.TableName) == null)
                {
                    Boolean changes = true;
                    switch (action)
                    {
                        // Update and Create both upsert by Guid, replacing the match or appending
                        // the field.
                        case NotifyingAction.Update:
                            int index = _extraFields.FindIndex(x => x.Guid == extraField.Guid);
                            if (index >= 0)
                            {
                                _extraFields[index] = extraField;
                            }
                            else
                            {
                                _extraFields.Add(extraField);
                            }
                            break;
                        case NotifyingAction.Create:
                            int index2 = _extraFields.FindIndex(x => x.Guid == extraField.Guid);
                            if (index2 >= 0)
                            {
                                _extraFields[index2] = extraField;
                            }
                            else
                            {
                                _extraFields.Add(extraField);
                            }
                            break;
                        case NotifyingAction.Delete:
                            int index3 = _extraFields.FindIndex(x => x.Guid == extraField.Guid);
                            if (index3 >= 0)
                            {
                                _extraFields.RemoveAt(index3);
                            }
                            break;
                        default:
                            changes = false;
                            break;
                    }
                    if (changes)
                    {
                        // Unlike the line class, this setter notifies every view model that the
                        // base fields changed, before the property notification below.
                        ExtraFields = _extraFields;
                        RaisePropertyChanged("ExtraFields");
                    }
                }
            }
            else if (notifyingType == typeof(ExtraFieldsTable))
            {
                ExtraFieldsTable extraTable = entity as ExtraFieldsTable;
                if (extraTable != null && extraTable.TypeName == typeof(SalesDocument).Name)
                {
                    Boolean changes = true;
                    switch (action)
                    {
                        case NotifyingAction.Update:
                            int index = _extraTables.FindIndex(x => x.Guid == extraTable.Guid);
                            if (index >= 0)
                            {
                                _extraTables[index] = extraTable;
                            }
                            else
                            {
                                _extraTables.Add(extraTable);
                            }
                            break;
                        case NotifyingAction.Create:
                            int index2 = _extraTables.FindIndex(x => x.Guid == extraTable.Guid);
                            if (index2 >= 0)
                            {
                                _extraTables[index2] = extraTable;
                            }
                            else
                            {
                                _extraTables.Add(extraTable);
                            }
                            break;
                        case NotifyingAction.Delete:
                            int index3 = _extraTables.FindIndex(x => x.Guid == extraTable.Guid);
                            if (index3 >= 0)
                            {
                                _extraTables.RemoveAt(index3);
                            }
                            break;
                        default:
                            changes = false;
                            break;
                    }
                    if (changes)
                    {
                        // Reassigning reruns ProcessExtraTables, so the lists and any new view
                        // models follow the change.
                        ExtraFieldsTables = _extraTables;
                        RaisePropertyChanged("ExtraFieldsTables");
                    }
                }
            }
        }


        IEnumerable<Type> ISubscriber.SubscribingTypes
        {
            get { return _subscribingTypes; }
        }

        string ISubscriber.SubscriberKey
        {
            get { return _subscriberKey; }
        }
    }
    /// <summary>
    /// Orders tables in ascending Order.
    /// </summary>
    public class ExtraFieldsTableOrderSort : IComparer<ExtraFieldsTable>
    {

        /// <summary>
        /// Compare 2 ExtraFieldsTable objects by order
        /// </summary>
        /// <param name="x">First Object</param>
        /// <param name="y">Second Object</param>
        public int Compare(ExtraFieldsTable x, ExtraFieldsTable y)
        {
            // Equal Order values return 0. List.Sort is unstable, so it may swap such tables,
            // whereas ProcessExtraTables uses the stable OrderBy instead.
            int toReturn = 0;
            if (x.Order > y.Order)
            {
                toReturn = 1;
            }
            else if (x.Order < y.Order)
            {
                toReturn = -1;
            }
            return toReturn;
        }
    }

    public class EntityExtraFieldOrderSort : IComparer<EntityExtraField>
    {

        /// <summary>
        /// Compare 2 EntityExtraField objects by order
        /// </summary>
        /// <param name="x">First Object</param>
        /// <param name="y">Second Object</param>
        public int Compare(EntityExtraField x, EntityExtraField y)
        {
            // Returns 1 when x has the larger Order, -1 when smaller and 0 when equal; for
            // example, Orders 5 and 2 give 1, which places the field with Order 2 first.
            int toReturn = 0;
            if (x.Order > y.Order)
            {
                toReturn = 1;
            }
            else if (x.Order < y.Order)
            {
                toReturn = -1;
            }
            return toReturn;
        }
    }
}
