/*
 * Base for recreating a document received from another party as a new local document.
 * ProcessDocument clones the origin and resets its numbering, type, series and salesman. It points
 * the copy at the given entity and links it back through a B2B document reference. It then
 * resolves a document type and series, replays each line through ManageDetails and the subclass's
 * SetItem, and finally calculates, validates and saves through a SalesDocumentManager. B2B config
 * is loaded once per instance; _documentManager is rebuilt on every call and shared with
 * subclasses.
 */
using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.B2B
{
    public abstract class B2BDocumentProcessor : IB2BDocumentProcessor
    {
        private readonly DbUniversal _context;
        private readonly B2BConfig _b2bConfig;
        private readonly B2BDocumentMappingSettings _b2bDocumentMappingSettings;

        /// <summary>
        /// Null until ProcessDocument runs; SetSerie, ManageDetails and the subclasses' SetItem all
        /// rely on it being set first.
        /// </summary>
        protected SalesDocumentManager _documentManager;

        protected B2BDocumentProcessor(DbUniversal context)
        {
            _context = context;

            _b2bConfig = new B2BConfig();
            // Get fills _b2bConfig in place; its return value is not checked here.
            new ConfigProvider(_context).Get(_b2bConfig);
            _b2bDocumentMappingSettings = _b2bConfig.DocumentMappingSettings;
        }
        protected abstract EDocumentType TargetDocumentType { get; }

        public FunctionResponse<ItemTransactionDocument> ProcessDocument(Entity entity, ItemTransactionDocument document)
        {
            var result = new FunctionResponse<ItemTransactionDocument>(true);
            try
            {
                var newDocument = document.Clone(true, true, false);
                // Numbering fields are reset so the copy is saved as a new document and takes the
                // local type, series and salesman set below, not the sender's.
                newDocument.IsNew = true;
                newDocument.Series = 0;
                newDocument.SeriesEntity = new XConfigDocumentsSeriesBE();
                newDocument.TypeEntity = new XConfigDocumentsTypesBE();
                newDocument.SalesManId = 0;

                newDocument.Account = entity;
                newDocument.Address = new EntityAddress(entity).ToAddress();
                // Keeps the origin's identifier on the copy as an external reference.
                newDocument.ExtraDocReference = document.DocumentIdentifier;

                _documentManager = InitDocumentManager();
                _documentManager.CurrentDocument = newDocument;
                _documentManager.CurrentDocument.ATDocCodeId = "";

                // The IntegrationB2B relation links the origin Guid to the new document's Guid.
                var documentReference = new DocumentReferenceBE() { RelationType = DocumentRelationType.IntegrationB2B, OriginDocumentGuid = document.Guid, DestinationDocumentGuid = newDocument.Guid };
                _documentManager.CurrentDocument.DocumentReferences = new() { documentReference };

                var docNatureTypeInfo = default(XConfigDocumentsTypesBE);
                var docSerie = default(int?);

                // Type resolution falls through in order: an entity rule, then
                // DocumentTypesByNature, then the first type of the destination nature; if all
                // three fail, error 46516 is returned. Only an entity rule can also fix the
                // series.
                var entityMapping = _b2bDocumentMappingSettings.GetEntityDocumentMapping(entity.KeyId, document);
                if (entityMapping is not null)
                {
                    docNatureTypeInfo = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == entityMapping.DocumentTypeId);
                    docSerie = entityMapping.Serie;
                }

                // An entity rule whose DocumentTypeId is missing from the global list falls
                // through here, but the series it carried is still applied below.
                if (docNatureTypeInfo == null)
                {
                    docNatureTypeInfo = _b2bDocumentMappingSettings.GetDocumentTypeByOriginNature(document.InvoiceType);
                }

                if (docNatureTypeInfo == null)
                {
                    docNatureTypeInfo = _b2bDocumentMappingSettings.GetDocumentTypesByOriginNature(document.InvoiceType).FirstOrDefault();
                }

                if (docNatureTypeInfo == null)
                {
                    result.AppendError(Language.Translate(46516));
                    return result;
                }

                // The type must be set before the series, because SetSerie reads
                // CurrentDocument.Type to find the terminal defaults.
                _documentManager.SetType(docNatureTypeInfo.Id);
                if (docSerie.HasValue)
                {
                    _documentManager.SetSeries(docSerie.Value);
                }
                else
                {
                    SetSerie();
                }

                // The salesman becomes the current user, not the origin's salesman, which was
                // reset to 0 above.
                _documentManager.SetSalesman(SystemSettings.CurrentUser);
                _documentManager.SetHeaderDiscountPercentage1(document.HeaderDiscountPercentage.Percentage1);
                _documentManager.SetHeaderDiscountPercentage2(document.HeaderDiscountPercentage.Percentage2);
                _documentManager.SetHeaderDiscountPercentage3(document.HeaderDiscountPercentage.Percentage3);

                // Detalhes
                result.Merge(ManageDetails());
                // Stops before Calculate and Save as soon as a line cannot be matched to an item.
                if (!result.Success)
                    return result;

                _documentManager.Calculate();
                _documentManager.Validate(false, true, true, false, false, true, true, true, true);

                // A DocumentValidationException from these steps reaches the caller with its own
                // message; any other exception is replaced by translated text 46517 that names the
                // origin document.
                _documentManager.Save();

                result.ResponseData = _documentManager.CurrentDocument;
            }
            catch (DocumentValidationException ex)
            {
                Log.Write(ex);
                result.AppendError(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                result.AppendError(Language.Translate(46517, document.DocumentIdentifier));
            }

            return result;
        }

        /// <summary>
        /// Series priority: the configured DefaultSerieEntity when it is above 0, then the
        /// terminal's SerieId when online and above 0, and otherwise the manager's default series.
        /// When offline, or when the terminal has no defaults, the terminal series is ignored.
        /// </summary>
        protected virtual void SetSerie()
        {
            if (_b2bConfig.GeneralSettings.DefaultSerieEntity > 0)
            {
                _documentManager.SetSeries(_b2bConfig.GeneralSettings.DefaultSerieEntity);
            }
            else
            {
                var documentManager = _documentManager.CurrentDocument;
                var docDefaultConfig = _documentManager.CurrentTerminal.GetDocDefaultsConfig(documentManager.Type);

                if (docDefaultConfig == null)
                {
                    _documentManager.SetSeries(_documentManager.GetDefaultSerie());
                    return;
                }

                if (!GlobalVars.IsOffline)
                {
                    if (docDefaultConfig.SerieId > 0)
                    {
                        _documentManager.SetSeries(docDefaultConfig.SerieId, true);
                    }
                    else
                    {
                        _documentManager.SetSeries(_documentManager.GetDefaultSerie());
                    }
                }
                else
                {
                    _documentManager.SetSeries(_documentManager.GetDefaultSerie());
                }
            }
        }

        /// <summary>
        /// Returns false when the line's item cannot be resolved; ManageDetails then reports error
        /// 46518 with the item key and description.
        /// </summary>
        protected abstract bool SetItem(SalesDocumentDetail detail);

        /// <summary>
        /// Takes a snapshot of the incoming lines before clearing them, so each one can be replayed
        /// through the detail manager. Processing stops at the first line that fails, and lines
        /// already handled stay in place.
        /// </summary>
        protected virtual FunctionResponse ManageDetails()
        {
            var result = new FunctionResponse(true);

            var detailManager = _documentManager.DetailManager;
            var onlineDetails = _documentManager.CurrentDocument.Details.ToList();
            _documentManager.CurrentDocument.Details.Clear();
            foreach (var onlineDetail in onlineDetails)
            {
                // A clone is initialised, so onlineDetail keeps the origin values that are read
                // back below.
                detailManager.Init(onlineDetail.Clone(), true, true);

                if (!SetItem(detailManager.CurrentDetail))
                {
                    result.AppendError(Language.Translate(46518, onlineDetail.Item.KeyId, onlineDetail.Item.Description));
                    return result;
                }

                // These are applied after SetItem, so the origin line's description, quantity,
                // price and discounts are the last values set on the detail.
                detailManager.SetItemDescription(onlineDetail.Description);
                detailManager.SetQuantity(onlineDetail.Quantity);
                detailManager.SetPrice(onlineDetail.UnitPrice);
                detailManager.SetDiscountPercentage1(onlineDetail.DiscountPercent.Percentage1);
                detailManager.SetDiscountPercentage2(onlineDetail.DiscountPercent.Percentage2);
                detailManager.SetDiscountPercentage3(onlineDetail.DiscountPercent.Percentage3);
            }

            return result;
        }

        /// <summary>
        /// A fresh manager is created per call, bound to this instance's context and to
        /// TargetDocumentType.
        /// </summary>
        protected virtual SalesDocumentManager InitDocumentManager()
        {
            var documentManager = new SalesDocumentManager(_context, TargetDocumentType);
            documentManager.Init();
            return documentManager;
        }
    }
}
