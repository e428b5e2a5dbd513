/*
 * Adapts one PointsDiscountManager to the presenter framework and to row-by-row import. Almost
 * every setter, save, void and validate call forwards to that manager, which holds the document
 * being edited as its CurrentDocument. Save, Delete and Validate first replace that current
 * document with the one passed in. GetAll reads the current document's type and series to choose
 * which stored documents to list. Parse keeps the current series, re-initialises the manager and
 * fills a fresh document for each imported row. Because all of these share the manager's current
 * document, interleaved sequences on one presenter overwrite each other's document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.Presenter
{
    public class PointsDiscountPresenter : PresenterBase<PointsDiscountDocument>, ISwiftImport
    {
        #region Private fields
        /// <summary>
        /// The one manager for this presenter's lifetime; Init is called on it by the constructor,
        /// by InitializeNewDocument and by every Parse call.
        /// </summary>
        private PointsDiscountManager _pointsManager;
        /// <summary>
        /// Last list produced by GetAll; GetEntityList returns this same object cast back to its
        /// typed list.
        /// </summary>
        private List<PointsDiscountDocument> _documentList;
        #endregion

        /// <summary>
        /// Public delegate field raised by OnDocumentStatusReasonRequest so a view can supply a
        /// status reason; because it is a field, assigning to it replaces earlier handlers.
        /// </summary>
        public EventHandler<DocumentStatusReasonRequestEventArgs> DocumentStatusReasonRequest;
     
        #region Constructors

        public PointsDiscountPresenter()
        {
            _pointsManager = new PointsDiscountManager();
            // Init runs here so CurrentDocument is already set when FindUser, FindEntity, GetAll
            // or Parse read from it.
            _pointsManager.Init();
        }
         #endregion

      
        public PointsDiscountManager PointsManager
        {
            get { return _pointsManager; }
        }

        public PointsDiscountDocument CurrentDocument
        {
            get 
            {
                if (_pointsManager != null)
                    return _pointsManager.CurrentDocument;
                else return null;
            }
        }

        public Type ModelType
        {
            get
            {
                return typeof(PointsDiscountDocument);
            }
        }

        public PresenterBase Presenter
        {
            get { return this; }
        }

        public SwiftImportConfig Config
        {
            get;
            set;
        }

        public SwiftImportDataSource Source
        {
            get;
            set;
        }
        /// <summary>
        /// Always true.
        /// </summary>
        public bool ShowMessages
        {
            get
            {
                return true;
            }
        }
        public void CalculateDiscount()
        {
            _pointsManager.Calculate();
        }


        public bool SetItem(ItemBE item)
        {
            return _pointsManager.SetItem(item);
        }

        public bool SetNumber(int number)
        {
            return _pointsManager.SetNumber(number);
        }

        public bool SetType(int docTypeId)
        {
            return _pointsManager.SetType(docTypeId);
        }

        public bool SetSeries(int seriesId)
        {
            return _pointsManager.SetSeries(seriesId);
        }

        public void InitializeNewDocument()
        {
            _pointsManager.Init();
        }

        public bool SetObservation(string obs)
        {
            return _pointsManager.SetObservation(obs);
        }

        public bool SetTotalAmount(decimal value)
        {
            return _pointsManager.SetTotalAmount(value);
        }

        public bool SetSalesmanId(int salesmanid)
        {
            return _pointsManager.SetSalesmanId(salesmanid);
        }
        public bool SetItemKeyId(string itemKeyId)
        {
            return _pointsManager.SetItemKeyId(itemKeyId);
        }
        public bool SetVoucherValue(decimal value)
        {
            return _pointsManager.SetVoucherValue(value);
        }
        public bool SetPointsMovement(decimal points)
        {
            return _pointsManager.SetPointsMovement(points);
        }
        public bool SetItemQuantity(decimal quantity)
        {
            return _pointsManager.SetItemQuantity(quantity);
        }

        public bool SetDocument(PointsDiscountDocument document)
        {
            return _pointsManager.SetDocument(document);
        }

        public bool SetDiscountType(RalnoRa.Utils.PointsDiscountType discType)
        {
            return _pointsManager.SetDiscountType(discType);
        }

        public List<XConfigDocumentsTypesBE> GetDocumentsTypesList()
        {
            // Keeps only document types whose InvoiceType is "DCP"; a new list is built on each
            // call and is empty when none match.
            return GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType.Equals("DCP")).ToList();
        }

        public bool SetVoucherDocType(XConfigDocumentsTypesBE docType)
        {
            return _pointsManager.SetVoucherDocType(docType);
        }

        public bool FindUser(out UserBE user, string searchString)
        {
            // Starts the search from a user whose Id is the current document's salesman, so
            // CurrentDocument must be set.
            UserPresenter UserPresenter = new UserPresenter();
            user = null;
            user = RalnoRa.GC.Core.Utils.Search.FindEntity<UserBE>(UserPresenter, new UserBE() { Id = _pointsManager.CurrentDocument.SalesManId }, searchString, true);
            // Returns true only when a user was found; otherwise user stays null.
            if (user != null)
                return true;
            else
                return false;
        }

        public bool FindEntity(out Entity entity, string searchString)
        {
            // The entity presenter is built for the manager's DefaultEntityType, and the search
            // starts from the current document's Entity.
            EntityPresenter entityPresenter = new EntityPresenter(_pointsManager.DefaultEntityType);
            entity = null;
            entity = RalnoRa.GC.Core.Utils.Search.FindEntity<Entity>(entityPresenter, _pointsManager.CurrentDocument.Entity, searchString);
            if (entity != null)
                return true;
            else
                return false;
        }

        public List<XConfigDocumentsSeriesBE> GetDocumentSeriesList()
        {
            // Keeps non-rectifying series; offline, it further keeps only ids listed in the
            // terminal's offline series, while online the condition is true and every
            // non-rectifying series passes.
            return RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Rectifying && (RalnoRa.Utils.GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(x.Id) : true)).ToList();
        }

        /// <summary>
        /// Counts a number as issued when it is at most the stored counter for that type and
        /// series. With counter 120, number 120 gives true and 121 gives false.
        /// </summary>
        public bool SaleTransactionExists(int type, int series, int number)
        {
            try
            {
                XConfigDocumentsCountersBE xDocCounter = new DocumentCounterProvider().Get(type, series);
                if (xDocCounter != null)
                {
                    return number <= xDocCounter.Counter;
                }
                // No counter row for the type and series gives false, as does any exception after
                // it is logged.
                return false;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        public bool LoadSalesDocument(int type, int series, int number)
        {
            PointsDiscountDocumentProvider pointProvider = new PointsDiscountDocumentProvider();
            try
            {               
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Returns the reason only when a handler is attached and sets Handled; otherwise it
        /// returns an empty string.
        /// </summary>
        public string OnDocumentStatusReasonRequest()
        {
            if (this.DocumentStatusReasonRequest != null)
            {
                DocumentStatusReasonRequestEventArgs eventArgs = new DocumentStatusReasonRequestEventArgs();
                // Passed to the handler as the allowed length of the reason; this method does not
                // check the returned text against it.
                eventArgs.TextMaxLength = 50;
                this.DocumentStatusReasonRequest(this, eventArgs);
                if (eventArgs.Handled)
                {
                    return eventArgs.StatusReason;
                }
            }
            return "";
        }

        public override bool Save(PointsDiscountDocument value, bool isNew)
        {            
            // The given document becomes the manager's current one before saving, and it stays
            // current afterwards.
            _pointsManager.CurrentDocument = value;
            return _pointsManager.Save();
        }


        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            PointsDiscountDocumentProvider provider = new PointsDiscountDocumentProvider();
            // Needs the current document's SeriesEntity and TypeEntity to be set; both ids select
            // the documents to load.
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria() { SeriesId = _pointsManager.CurrentDocument.SeriesEntity.Id, TypeId = _pointsManager.CurrentDocument.TypeEntity.Id };
            // The false argument is passed unchanged to the provider.
            _documentList = provider.GetForTypeAndSeries(criteria, false);
            return _documentList;
        }

        public override bool Save(Object value, bool isNew)
        {           
            // Any value that is not a PointsDiscountDocument, null included, returns false without
            // saving.
            PointsDiscountDocument temp = value as PointsDiscountDocument;
            if (temp != null)
                return this.Save(temp, isNew);
            else
                return false;
        }

        public override List<PointsDiscountDocument> GetEntityList(bool LoadFullData = false)
        {
            // The cast holds because GetAll returns the List<PointsDiscountDocument> it stored in
            // _documentList.
            return (List<PointsDiscountDocument>)GetAll(LoadFullData);
        }

        /// <summary>Voids the given document (it becomes the manager's current one).</summary>
        public override bool Delete(PointsDiscountDocument value)
        {
            _pointsManager.CurrentDocument = value;
            return _pointsManager.Void();
        }

        public override bool Delete(object value)
        {
            // Unlike Save(object), a value of another type makes this cast throw instead of
            // returning false.
            return Delete((PointsDiscountDocument)value);
        }

        /// <summary>
        /// Loads by int or Guid key. A null key, any other key type, or a provider exception
        /// (logged) gives null.
        /// </summary>
        public override PointsDiscountDocument GetEntity<K>(K id)
        {
            PointsDiscountDocument itemBE = null;
            if (id != null)
            {
                try
                {
                    PointsDiscountDocumentProvider provider = new PointsDiscountDocumentProvider();

                    if (id is Int32)
                    {
                        itemBE = provider.Get(((Int32)Convert.ChangeType(id, typeof(int))));
                    }
                    else if (id is Guid)
                    {
                        // The Guid key is rebuilt from its string form before the provider lookup.
                        Guid key = new Guid(id.ToString());
                        itemBE = provider.Get(key);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
            return itemBE;
        }

        /// <summary>
        /// Casts entit and makes it the manager's current document. A failed manager check gives
        /// Success false with no message, and only an exception (an invalid cast included) adds its
        /// message to ErrorList.
        /// </summary>
        public FunctionResponse Validate(object entit)
        {
            FunctionResponse response = new FunctionResponse();
            try
            {
                _pointsManager.CurrentDocument = (PointsDiscountDocument)entit;
                response.Success = _pointsManager.Validate();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                response.Success = false;
                response.ErrorList.Add(ex.Message);
            }
            return response;
        }

        public List<ImportDataField> GetFields()
        {
            // Import fields are read from the attributes on PointsDiscountImport, so that class
            // decides which columns can be mapped.
            return new List<ImportDataField>(RalnoRa.Utils.Extensions.GetSwiftImportFields(typeof(PointsDiscountImport), true, true));
        }

        public System.Collections.ObjectModel.ObservableCollection<Column> GetColumns()
        {

            // Column FieldName values are property paths on the document. "Account.KeyId", for
            // example, reads KeyId from the document's Account.
            return new System.Collections.ObjectModel.ObservableCollection<Column>(new List<Column>(){
                new Column(){FieldName = "Account.KeyId",
                    FieldCaption = Utils.Localization.Language.Translate(StringId.KeyId).ToString(),
                    PropertyType = typeof(string),
                    Width=50,                    
                },

                new Column(){FieldName = "Account.Name",
                    FieldCaption = Utils.Localization.Language.Translate(StringId.Name).ToString(),
                    PropertyType = typeof(string),
                    Width = 200,
                },

                new Column(){FieldName = "CreateDate",
                    FieldCaption = Utils.Localization.Language.Translate(StringId.CreationDate).ToString(),
                    PropertyType = typeof(RalnoRa.Framework.Date),
                    Width = 75,
                },

                 new Column(){FieldName = "PointsMovement",
                    FieldCaption = Utils.Localization.Language.Translate(StringId.PointsMovement).ToString(),
                     Width=50,
                    PropertyType = typeof(decimal),                   
                },

                  new Column(){FieldName = "ItemKeyId",
                    FieldCaption = Utils.Localization.Language.Translate(StringId.ItemKeyId).ToString(),
                    PropertyType = typeof(string),
                    Width = 50,
                },

                   new Column(){FieldName = "ItemQuantity",
                    FieldCaption = Utils.Localization.Language.Translate(StringId.ItemQnt).ToString(),
                    PropertyType = typeof(decimal),
                    Width = 50,
                },

                   new Column(){FieldName = "DiscountType",
                    FieldCaption = Utils.Localization.Language.Translate(StringId.DiscType).ToString(),
                    PropertyType = typeof(PointsDiscountType),
                    Width = 100,
                },

                new Column(){FieldName = "Observations",
                    FieldCaption = Utils.Localization.Language.Translate(StringId.Observations).ToString(),
                    PropertyType = typeof(string),
                    Width = 200,},
            });
        }

        /// <summary>
        /// Row shape used by Parse. EntityKeyId, Points and ItemKeyId carry SwiftImportField(true),
        /// and the other three properties do not.
        /// </summary>
        private sealed class PointsDiscountImport
        {
            [SwiftImportField(true)]
            [DisplayNameLocalized(StringId.KeyId)]
            public string EntityKeyId { get; set; }

            [SwiftImportField(true)]
            public decimal Points { get; set; }

            public string Observations { get; set; }

            [SwiftImportField(true)]
            public string ItemKeyId { get; set; }

            public decimal Quantity { get; set; }

            /// <summary>
            /// Enum value as an int; Parse treats 0 as "leave the manager's discount type
            /// unchanged".
            /// </summary>
            public int DiscountType { get; set; }
        }

        public object Parse(System.Data.DataRow tableRow, out bool isNew)
        {
            // Every parsed row is reported as a new document.
            isNew = true;
            // Quantity starts at 1, so a row that leaves it unset imports one unit.
            var source = new PointsDiscountImport { Quantity = 1 };
            SwiftImportApplyViewModel.SetValues(typeof(PointsDiscountImport), tableRow, Config.Fields, source);

            // The series is read before Init and set again afterwards, so every imported row stays
            // in the series chosen before the import.
            int seriesId = _pointsManager.CurrentDocument.Series;
            _pointsManager.Init();
            _pointsManager.SetSeries(seriesId);

            _pointsManager.SetItemKeyId(source.ItemKeyId);       
            _pointsManager.SetItemQuantity(source.Quantity);           
            // Only the account's KeyId comes from the row, and the account is passed to the
            // manager with no other fields set.
            _pointsManager.SetAccount(new Account() { KeyId = source.EntityKeyId });
            _pointsManager.SetPointsMovement(source.Points);          
            _pointsManager.SetObservation(source.Observations);

            // A non-zero value is cast straight to the enum; for example, 2 becomes
            // PointsDiscountType value 2.
            if (source.DiscountType != 0)
            {
                _pointsManager.SetDiscountType((PointsDiscountType)source.DiscountType);
            }
            // Returns the manager's current document as filled from this row.
            return _pointsManager.CurrentDocument;
        }
    }
}
