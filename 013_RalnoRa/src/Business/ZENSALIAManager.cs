/*
 * Links local records to a remote B2B API. It stores the access configuration, subscribes to other
 * businesses by VAT, grants and revokes authorizations to them, and sends, lists, integrates and
 * rejects documents. The constructor builds every data provider over one data context, and creates
 * the shared _b2bApi client only when a stored configuration loads; SaveAccessConfig creates it
 * later if needed. In most methods the local record changes only after the matching remote call
 * succeeds. Each document operation first saves an operation-history row as Pending, then updates
 * it to Success or Failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalnoRa.Business.B2B;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.License;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public class ZENSALIAManager
    {
        /// <summary>
        /// Cached configuration, filled by GetConfig, SaveAccessConfig or DeleteAccessConfig. While
        /// it is null, CanBeExecute is false and IsDocumentEligibleForSending finds no document
        /// types, so nothing is sent.
        /// </summary>
        private B2BConfig _b2bConfig;

        private readonly B2BAuthorizationProvider _authorizationProvider;
        private readonly DocumentReferenceProvider _documentReferenceProvider;
        private readonly SalesDocumentProvider _salesDocumentProvider;
        private readonly B2BSubscriptionProvider _subscriptionsProvider;
        private readonly ConfigProvider _configProvider;
        private readonly B2BDocumentOperationHistoryProvider _operationHistoryProvider;

        /// <summary>
        /// Shared remote client, set by the constructor when a configuration loads or by
        /// SaveAccessConfig. Every method except SaveAccessConfig uses it directly, so it must
        /// exist before they are called.
        /// </summary>
        private B2BApiClient _b2bApi;


        /// <summary>
        /// The module counts as active when licensed, or whenever a debugger is attached to the
        /// process.
        /// </summary>
        public static bool IsActiveModule => SolroMex.IsModuleActive(LicenseModules.B2B) || System.Diagnostics.Debugger.IsAttached;

        /// <summary>
        /// A missing configuration yields false, just like a configuration whose Active flag is
        /// off.
        /// </summary>
        public bool CanBeExecute => _b2bConfig?.Active == true;

        public ZENSALIAManager() : this(Db.CurrentDatabase) { }
        
        /// <summary>
        /// All six providers share dataContext. GetConfig below loads through its own parameterless
        /// ConfigProvider, not through _configProvider.
        /// </summary>
        public ZENSALIAManager(DbUniversal dataContext)
        {
            _authorizationProvider = new B2BAuthorizationProvider(dataContext);
            _documentReferenceProvider = new DocumentReferenceProvider(dataContext);
            _salesDocumentProvider = new SalesDocumentProvider(dataContext);
            _subscriptionsProvider = new B2BSubscriptionProvider(dataContext);
            _configProvider = new ConfigProvider(dataContext);
            _operationHistoryProvider = new B2BDocumentOperationHistoryProvider(dataContext);

            // Initialize API client
            if (GetConfig(out B2BConfig config))
            {
                _b2bApi = new B2BApiClient(config);
            }
        }

        /// <summary>
        /// Saves remotely first. The local save runs only if the remote save succeeded. Either
        /// failure returns false and leaves the cached configuration and the update notification
        /// untouched.
        /// </summary>
        public bool SaveAccessConfig(B2BConfig b2bConfig)
        {
            // An existing client is kept; only a missing one is built from the configuration being
            // saved.
            _b2bApi ??= new B2BApiClient(b2bConfig);

            if (!_b2bApi.SaveAccessConfig(b2bConfig)) return false;
            if (!_configProvider.Save(b2bConfig)) return false;

            _b2bConfig = b2bConfig;
	        // Clearing IsNew lets later saves of this cached instance be handled as an update of
	        // the stored row.
	        _b2bConfig.IsNew = false;

            DataOperationsManager.OnUpdate(_b2bConfig);

            return true;
        }

        /// <summary>
        /// Reports false if either deletion failed. The cache and the delete notification change
        /// only when both succeed.
        /// </summary>
        public bool DeleteAccessConfig(B2BConfig b2bConfig)
        {
            bool isSuccess = _b2bApi.DeleteAccessConfig();
            // The &= operator does not short-circuit, so the local delete still runs after a
            // failed remote delete.
            isSuccess &= _configProvider.Delete(b2bConfig);

            if (!isSuccess)
                return false;

            _b2bConfig = b2bConfig;
            DataOperationsManager.OnDelete(b2bConfig);

            return isSuccess;
        }

        /// <summary>
        /// Returns those entities that have no stored subscription and whose VAT the API reports as
        /// a public business. Null or empty input gives an empty list. Cancellation discards any
        /// matches found so far and also returns an empty list.
        /// </summary>
        public List<Entity> GetEntitiesWithPublicSubscription(List<Entity> entities, CancellationToken? cancellationToken = null)
        {
            var responseData = new List<Entity>();
            if (entities is not { Count: > 0 })
                return responseData;

            foreach (Entity entity in GetEntitiesWithoutActiveSubscriptions(entities))
            {
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    return [];
                }

                // One remote call per remaining entity, so the time grows with the list size.
                if (_b2bApi.CheckIsPublicBusiness(entity.Vat))
                {
                    responseData.Add(entity);
                }
            }

            return responseData;
        }

        public List<B2BSubscription> GetSubscriptions(bool verifySubscriptions = false)
        {
            // With verifySubscriptions true, the stored list is reconciled with the API before it
            // is returned.
            List<B2BSubscription> subscriptions = _subscriptionsProvider.GetAll();

            if (verifySubscriptions)
                subscriptions = VerifySubscriptions(subscriptions);

            return subscriptions;
        }

        /// <summary>
        /// Checks whether given subscriptions are confirmed/revoked. Saves the updated subscriptions, if any.
        /// </summary>
        /// <param name="subscriptions">Subscriptions to verify whether they were confirmed/revoked.</param>
        /// <returns>Verified subscriptions.</returns>
        public List<B2BSubscription> VerifySubscriptions(List<B2BSubscription> subscriptions)
        {
            // Null input returns an empty list without calling the API.
            if (subscriptions == null)
                return [];

            // One remote call fetches every approved VAT. Matching is an exact string compare
            // against the stored Vat, which the subscribe methods store in alphanumeric form.
            HashSet<string> approvedVats = _b2bApi.GetApprovedSubscriptions();
            foreach (B2BSubscription subscription in subscriptions)
            {
                // Example: a stored Pendding subscription whose VAT is approved becomes Active and
                // is saved. An Active one that is no longer approved falls back to Pendding. Any
                // other state is left as is. The false argument marks the saves as updates, while
                // new rows elsewhere pass true.
                if (approvedVats.Contains(subscription.Vat))
                {
                    if(subscription.SubscriptionState != B2BSubscriptionState.Active)
                    {
	                    subscription.SubscriptionState = B2BSubscriptionState.Active;
	                    _subscriptionsProvider.Save(subscription, false);
                    }
                }
                else if (subscription.SubscriptionState == B2BSubscriptionState.Active)
                {
	                subscription.SubscriptionState = B2BSubscriptionState.Pendding;
	                _subscriptionsProvider.Save(subscription, false);
                }
            }

            return subscriptions;
        }

        /// <summary>
        /// Collects errors across all keys, not stopping at the first failure. Null or empty input
        /// returns a default FunctionResponse. Cancellation returns a fresh response, dropping the
        /// errors collected so far.
        /// </summary>
        public FunctionResponse SubscribeBusinesses(List<string> entityKeyIds, CancellationToken? cancellationToken = null)
        {
            if (entityKeyIds is not { Count: > 0 })
                return new FunctionResponse();

            var response = new FunctionResponse(true);
            foreach (string entityKeyId in entityKeyIds)
            {
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    return new FunctionResponse();
                }

                FunctionResponse<Entity> validateEntityResponse = ValidateEntityForSubscription(entityKeyId);
                // Merging copies each validation error into the overall response. A failed entity
                // is then skipped by the check below.
                response.Merge(validateEntityResponse);

                if (!validateEntityResponse.Success)
                    continue;

                Entity entity = validateEntityResponse.ResponseData;
                // The raw entity VAT goes to the API; a rejected call adds an error with the
                // entity name and moves on to the next key.
                if (!_b2bApi.Subscribe(entity.Vat))
                {
                    response.AppendError(Language.Translate(46500, entity.Name));
                    continue;
                }

                // Stored as new with the VAT reduced to alphanumeric, and left Pendding until
                // VerifySubscriptions sees the VAT among approved ones.
                _subscriptionsProvider.Save(new B2BSubscription
                {
                    KeyId = entityKeyId,
                    Vat = entity.Vat.GetAlphaNumeric(),
                    SubscriptionState = B2BSubscriptionState.Pendding
                }, true);
            }

            return response;
        }

        /// <summary>
        /// Subscribes one entity using a code shared by the other business. Unlike the bulk path,
        /// the stored subscription is Active at once.
        /// </summary>
        public FunctionResponse SubscribeBusiness(string entityKeyId, string sharedCode)
        {
            var response = new FunctionResponse(true);
            FunctionResponse<Entity> validateEntityResponse = ValidateEntityForSubscription(entityKeyId);
            response.Merge(validateEntityResponse);
            // Validation errors return before any remote call is made.
            if (!response.Success)
                return response;

            string entityVat = validateEntityResponse.ResponseData.Vat;
            if (!_b2bApi.SubscribeWithSharedCode(entityVat, sharedCode))
            {
                response.AppendError(Language.Translate(46501));
                return response;
            }

            _subscriptionsProvider.Save(new B2BSubscription
            {
                KeyId = entityKeyId,
                Vat = entityVat.GetAlphaNumeric(),
                SubscriptionState = B2BSubscriptionState.Active
            }, true);
            return response;
        }

        /// <summary>
        /// Returns false for a null or invalid subscription, or when the remote unsubscribe fails;
        /// the local row is deleted only after remote success.
        /// </summary>
        public bool UnsubscribeBusiness(B2BSubscription subscription)
        {
            if (subscription == null || !subscription.IsValid)
                return false;

            if (!_b2bApi.Unsubscribe(subscription.Vat))
                return false;

            _subscriptionsProvider.Delete(subscription);
            return true;
        }

        public HashSet<string> GetPendingRequests() => _b2bApi.GetPendingRequests();

        /// <summary>
        /// The authorization is stored as a new row, and only after the API accepts the VAT.
        /// </summary>
        public bool AuthorizeBussiness(B2BAuthorization authorization)
        {
            if (authorization == null) return false;

            if (!_b2bApi.Authorize(authorization.Vat)) return false;

            _authorizationProvider.Save(authorization, true);

            return true;
        }

        public List<B2BAuthorization> GetAuthorizations(bool verifyAuthorizations = false)
        {
            // With verifyAuthorizations true, the stored list is reconciled with the API's
            // authorized VATs.
            List<B2BAuthorization> authorizations = _authorizationProvider.GetAll();

            if (verifyAuthorizations)
                authorizations = VerifyAuthorizations(authorizations);

            return authorizations;
        }

        /// <summary>
        /// Reconciles in place: it changes the passed list and empties matched VATs out of the
        /// remote set. Example: stored {A, B} and remote {B, C} leave B alone, remove and delete A,
        /// and add and save C. A null remote set returns an empty list and changes no storage.
        /// </summary>
        public List<B2BAuthorization> VerifyAuthorizations(List<B2BAuthorization> authorizations)
        {
            HashSet<string> authorizationsVats = _b2bApi.GetAuthorizedRequests();
            if (authorizationsVats == null)
                return [];

            var authorizationsToDelete = new List<B2BAuthorization>();
            var authorizationsToSave = new List<B2BAuthorization>();
            // Loops over a copy because the original list is modified inside the loop.
            foreach (B2BAuthorization authorization in authorizations.ToList())
            {
                if (authorizationsVats.Contains(authorization.Vat))
                {
                    // Whatever stays in the set after this loop exists only remotely and is added
                    // below.
                    authorizationsVats.Remove(authorization.Vat);
                    continue;
                }

                authorizations.Remove(authorization);
                authorizationsToDelete.Add(authorization);
            }

            foreach (string vat in authorizationsVats)
            {
                var authorization = new B2BAuthorization { Vat = vat };
                // Looks for a loaded entity whose alphanumeric VAT equals the remote VAT string.
                Entity entity = GlobalVars.GlobalListEntity.Find(x => x.Vat.GetAlphaNumeric() == vat);
                if (entity != null)
                {
                    authorization.KeyId = entity.KeyId;
                }
                else
                {
                    // With no matching entity, the VAT itself becomes the KeyId, so the row still
                    // has a key.
                    authorization.KeyId = vat;
                }

                authorizationsToSave.Add(authorization);
                authorizations.Add(authorization);
            }

            _authorizationProvider.Save(authorizationsToSave);
            _authorizationProvider.Delete(authorizationsToDelete);

            return authorizations;
        }

        /// <summary>
        /// Revokes authorization to the vat-number, represented by given entity keyId.
        /// </summary>
        /// <param name="keyId">Represents authorized vat-number.</param>
        /// <returns>Returns whether it was successfuly revoked.</returns>
        public bool RevokeBusinessAuthorization(string keyId)
        {
            // A blank keyId or one with no stored authorization returns false without calling the
            // API.
            if (string.IsNullOrWhiteSpace(keyId))
                return false;

            B2BAuthorization authorization = _authorizationProvider.Get(keyId);
            if (authorization == null)
                return false;

            return RevokeBusinessAuthorization(authorization);
        }

        /// <summary>
        /// The local row is deleted only after the API confirms the revoke; a remote failure leaves
        /// it in place.
        /// </summary>
        public bool RevokeBusinessAuthorization(B2BAuthorization authorization)
        {
            if (authorization == null) return false;

            if (!_b2bApi.Revoke(authorization.Vat)) return false;

            _authorizationProvider.Delete(authorization);

            return true;
        }
        
        /// <summary>
        /// Sends given document to XD B2B, if document has an active subscription.
        /// </summary>
        /// <param name="document">Document to be sent.</param>
        /// <param name="showSuccessMessage">Indicates whether to show a notification after sending.</param>
        public void SendDocument(ItemTransactionDocument document, bool showSuccessMessage = false)
        {
            // Runs on the thread pool, so the caller returns before anything is sent. Every
            // outcome is reported through terminal notifications. Exceptions are logged and
            // notified, never rethrown, and showSuccessMessage only adds a message on success.
            Task.Run(() =>
            {
                try
                {
                    // Configuration and eligibility are checked inside the task, at the time it
                    // runs.
                    if (!CanBeExecute)
                        return;

                    if (!IsDocumentEligibleForSending(document))
                        return;

                    bool isSuccess = SendDocument(document);
                    if (!isSuccess)
                    {
                        MessageDispatcher.Notify(Language.Translate(46633), Language.Translate(47248, document.DocumentIdentifier),
                            MessageImage.Exclamation, NotificationTarget.Terminal, 0);
                        return;
                    }

                    if (showSuccessMessage)
                    {
                        MessageDispatcher.Notify(Language.Translate(46633), Language.Translate(46632),
                            MessageImage.Information, NotificationTarget.Terminal, 0);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("Failed to send document to ZENSALIA. " + document.DocumentIdentifier, ex);
                    MessageDispatcher.Notify(Language.Translate(46633), Language.Translate(47248, document.DocumentIdentifier),
                        MessageImage.Exclamation, NotificationTarget.Terminal, 0);
                }
            });
        }

        /// <summary>
        /// Checks in order, so the first match wins. A document with an IntegrationB2B reference
        /// reports Integrated even if its B2BSent flag is also set. A sent one reports Sent even if
        /// it would otherwise be eligible.
        /// </summary>
        public B2BDocumentStatus GetDocumentStatus(ItemTransactionDocument document)
        {
            if (document.DocumentReferences.Any(x => x.RelationType == DocumentRelationType.IntegrationB2B))
                return B2BDocumentStatus.Integrated;

            // Check if document is already sent
            if(document.ExtraInfo.B2BSent)
                return B2BDocumentStatus.Sent;

            if (IsDocumentEligibleForSending(document))
                return B2BDocumentStatus.Pending;

            return B2BDocumentStatus.NotEligibleToSend;
        }

        public List<B2BDocumentInfo> GetPendingDocuments(HashSet<string> exceptedDocumentIds)
        {
            return GetPendingDocuments(false, exceptedDocumentIds);
        }
        /// <summary>
        /// Joins remote pending documents to stored subscriptions by VAT and to loaded entities by
        /// KeyId. It keeps Active subscriptions only, skips excepted ids, and skips documents that
        /// already have an IntegrationB2B reference. A null except-set counts as empty.
        /// </summary>
        public List<B2BDocumentInfo> GetPendingDocuments(bool loadDocument, HashSet<string> exceptedDocumentIds)
        {
            exceptedDocumentIds ??= [];
            B2BDocumentInfoResponse[] pendingDocuments = _b2bApi.GetPendingDocuments();
            if (pendingDocuments is not { Length: > 0 })
                return [];

            List<B2BSubscription> activeSubscriptions = _subscriptionsProvider.GetAll();
            var returnList = (from doc in pendingDocuments
                              join s in activeSubscriptions on doc.Vat equals s.Vat
                              join e in GlobalVars.GlobalListEntity on s.KeyId equals e.KeyId
                              where s.SubscriptionState == B2BSubscriptionState.Active
	                              && !exceptedDocumentIds.Contains(doc.DocumentId)
	                              && _documentReferenceProvider.GetAllForDocument(Guid.Parse(doc.DocumentId), DocumentRelationType.IntegrationB2B) is { Count: 0 }
                              select new B2BDocumentInfo
                              {
                                  Issuer = e,
                                  DocumentId = doc.DocumentId
                              }).ToList();
            // Loading makes one remote call per result; a null result leaves that item's Document
            // unset.
            if (loadDocument)
            {
                foreach (B2BDocumentInfo item in returnList)
                {
                    ItemTransactionDocument doc = GetDocument(item);
                    if (doc != null)
                    {
                        item.Document = doc;
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Groups by the Issuer entity using Entity's default equality. An empty result gives an
        /// empty dictionary.
        /// </summary>
        public Dictionary<Entity, List<B2BDocumentInfo>> GetPendingDocumentsGroupedByIssuer(bool loadDocument, HashSet<string> exceptedDocumentIds)
        {
            List<B2BDocumentInfo> list = GetPendingDocuments(loadDocument, exceptedDocumentIds);
            if (list is not { Count: > 0 })
            {
                return [];
            }
            return list.GroupBy(x => x.Issuer).ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>
        /// Gets the B2B document from XD B2B based on the provided <seealso cref="B2BDocumentInfo"  />
        /// </summary>
        public ItemTransactionDocument GetDocument(B2BDocumentInfo b2BDocumentInfo)
        {
            // Delegates to the string overload with the info's DocumentId.
            return GetDocument(b2BDocumentInfo.DocumentId);
        }

        /// <summary>
        /// Gets the B2B document from API based on the provided document id.
        /// </summary>
        /// <param name="documentId">Document id.</param>
        public ItemTransactionDocument GetDocument(string documentId)
        {
            // Fetches straight from the API, with no local lookup or caching.
            return _b2bApi.GetDocument(documentId);
        }

        /// <summary>
        /// Runs the processor the factory picks for this document. It then confirms receipt
        /// remotely, using the document's Guid and the current user's name. A processing failure
        /// returns before the confirmation is sent. A confirmation failure adds an error and marks
        /// the history Failed, but returns the processed response.
        /// </summary>
        public FunctionResponse<ItemTransactionDocument> IntegrateDocument(Entity entity, ItemTransactionDocument document)
        {
            B2BDocumentOperationHistory history = GetOperationHistory(entity, document, B2BDocumentOperationType.Integrate);
            _operationHistoryProvider.Save(history, isNew: true);
            
            // Process document
            var documentProcessorFactory = new B2BDocumentProcessorFactory();
            FunctionResponse<ItemTransactionDocument> integrateResponse = documentProcessorFactory.Create(document).ProcessDocument(entity, document);
            if (!integrateResponse.Success)
            {
                history.StatusId = B2BDocumentOperationStatus.Failed;
                _operationHistoryProvider.Save(history, isNew: false);
                return integrateResponse;
            }

            // Send confirmation
            if (!_b2bApi.SendDocumentReceivedConfirmation(document.Guid.ToString(), SystemSettings.CurrentUser.Name))
            {
                integrateResponse.AppendError(Language.Translate(46519));
                history.StatusId = B2BDocumentOperationStatus.Failed;
                _operationHistoryProvider.Save(history, isNew: false);
                return integrateResponse;
            }

            history.StatusId = B2BDocumentOperationStatus.Success;
            // On success, DocumentGuid records the resulting local document. The incoming one is
            // already in ExternalDocumentGuid from GetOperationHistory.
            history.DocumentGuid = integrateResponse.ResponseData.Guid.ToString();
            _operationHistoryProvider.Save(history, isNew: false);

            return integrateResponse;
        }

        /// <summary>
        /// Uses a translated default text as the rejection reason.
        /// </summary>
        public bool IgnoreDocument(Entity entity, ItemTransactionDocument document)
        {
            return IgnoreDocument(entity, document, Language.Translate(47313));
        }

        /// <summary>
        /// A null document returns false before any history row is written. entity must be
        /// non-null, because GetOperationHistory reads its KeyId.
        /// </summary>
        public bool IgnoreDocument(Entity entity, ItemTransactionDocument document, string reason)
        {
            if (document == null)
                return false;

            B2BDocumentOperationHistory history = GetOperationHistory(entity, document, B2BDocumentOperationType.Ignore);
            _operationHistoryProvider.Save(history, isNew: true);

            // The rejection carries the document Guid, the current user's name and the reason. The
            // history status mirrors the remote result.
            bool isSuccess = _b2bApi.RejectDocument(document.Guid.ToString(), SystemSettings.CurrentUser.Name, reason);
            history.StatusId = isSuccess ? B2BDocumentOperationStatus.Success : B2BDocumentOperationStatus.Failed;
            _operationHistoryProvider.Save(history, isNew: false);

            return isSuccess;
        }
        

        /// <summary>
        /// Validates whether given entity upholds subscription conditions.<br/>
        /// Subscription conditions: entity has a VAT, entity doesn't have an active B2B subscription, entity with given <paramref name="entityKeyId"/> exists.
        /// </summary>
        /// <param name="entityKeyId">Selected entity keyId.</param>
        /// <returns>Returns a FunctionResponse that holds validation data.</returns>
        private FunctionResponse<Entity> ValidateEntityForSubscription(string entityKeyId)
        {
            // Checks run in order and stop at the first failure. On failure, ResponseData stays
            // unset and the response holds one translated error naming the key or the entity.
            var response = new FunctionResponse<Entity>(true);
            if (!GlobalVars.GlobalDictionaryEntities.ContainsKey(entityKeyId))
            {
                response.AppendError(Language.Translate(46497, entityKeyId));
                return response;
            }

            Entity entity = GlobalVars.GlobalDictionaryEntities[entityKeyId];
            if (string.IsNullOrWhiteSpace(entity.Vat))
            {
                response.AppendError(Language.Translate(46498, entity.Name));
                return response;
            }

            // Any stored subscription for the raw VAT counts as a duplicate, whatever its state.
            if (_subscriptionsProvider.GetByVat(entity.Vat) != null)
            {
                response.AppendError(Language.Translate(46499, entity.Name));
                return response;
            }

            response.ResponseData = entity;
            return response;
        }

        /// <summary>
        /// Gets B2B configuration.
        /// </summary>
        /// <param name="b2b">B2B configuration.</param>
        /// <returns>Returns true if configuration exists, otherwise returns false.</returns>
        private bool GetConfig(out B2BConfig b2b)
        {
            // The cache is used when present. Otherwise a new config is loaded and cached only on
            // success. On failure the out value is an unloaded new instance, and _b2bConfig stays
            // null, so the next call tries the store again.
            var success = true;
            if (_b2bConfig == null)
            {
                b2b = new B2BConfig();
                if (new ConfigProvider().Get(b2b))
                {
                    _b2bConfig = b2b;
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                b2b = _b2bConfig;
            }

            return success;
        }

        /// <summary>
        /// Determines whether given entities have a B2B subscription and returns their difference-set.
        /// </summary>
        /// <param name="entities">List of entities to determine whether they have an active condition.</param>
        /// <returns>List of entities with no active subscription.</returns>
        private List<Entity> GetEntitiesWithoutActiveSubscriptions(List<Entity> entities)
        {
            // A stored subscription in any state excludes an entity, matched by the entity's
            // alphanumeric VAT. With no subscriptions, a copy of the whole list is returned.
            List<B2BSubscription> subscriptions = _subscriptionsProvider.GetAll();
            if (subscriptions is null || subscriptions.Count == 0)
                return entities.ToList();

            return entities.Where(e => !subscriptions.Exists(s => s.Vat == e.Vat.GetAlphaNumeric())).ToList();
        }

        /// <summary>
        /// Sends given document to XD B2B.
        /// </summary>
        /// <param name="document">Document to be sent.</param>
        private bool SendDocument(ItemTransactionDocument document)
        {
            // The history row is saved as Pending before the remote call and updated afterwards
            // with the outcome.
            B2BDocumentOperationHistory history = GetOperationHistory(document.Entity, document, B2BDocumentOperationType.Transmit);
            _operationHistoryProvider.Save(history, isNew: true);

            string vat = document.Entity?.Vat?.GetAlphaNumeric();
            string guid = document.Guid.ToString();
            // TypeNameHandling.Objects writes .NET type names into the JSON, so a reader using the
            // same setting can rebuild the concrete types.
            string json = JsonConvert.SerializeObject(document, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects });

            bool isSuccess = _b2bApi.SendDocument(vat, guid, json);

            if (isSuccess)
            {
                // Sets the sent flag only on success, so a failed document stays eligible for
                // another attempt.
                MarkDocumentSent(document);
                history.StatusId = B2BDocumentOperationStatus.Success;
            }
            else
            {
                history.StatusId = B2BDocumentOperationStatus.Failed;
            }

            // Save operation history
            _operationHistoryProvider.Save(history, isNew: false);

            return isSuccess;
        }

        /// <summary>
        /// Marks given document as sent to XD B2B.
        /// </summary>
        /// <param name="document">Document to mark as sent.</param>
        private void MarkDocumentSent(ItemTransactionDocument document)
        {
            // Does nothing for a null document or one without ExtraInfo.
            if (document == null || document.ExtraInfo == null)
                return;

            // Once persisted, this flag makes IsDocumentEligibleForSending reject the document and
            // GetDocumentStatus report Sent.
            document.ExtraInfo.B2BSent = true;
            _salesDocumentProvider.InsertOrUpdateHeaderExtraData(document);
        }

        /// <summary>
        /// Indicated whether given document has to be sent to XD B2B.
        /// </summary>
        /// <param name="document">Document to determine its eligibility for sending.</param>
        /// <returns>Returns true of document conditions upholds, otherwise returns false.</returns>
        private bool IsDocumentEligibleForSending(ItemTransactionDocument document)
        {
            // A missing configuration or type list counts as no types to send. document.ExtraInfo
            // is read directly and must be present.
            int[] documentTypesToSend = _b2bConfig?.DocumentMappingSettings?.DocumentTypesToSend;
            // Check if document type should be sent
            if (document.ExtraInfo.B2BSent || (documentTypesToSend?.Contains(document.Type) != true))
                return false;

            // An entity without a VAT, or one that is blank once reduced to alphanumeric, is not
            // eligible.
            string vatNumber = document.Entity?.Vat?.GetAlphaNumeric();
            if (string.IsNullOrWhiteSpace(vatNumber))
                return false;

            // Check if document's entity has an active subscription
            B2BSubscription subscription = _subscriptionsProvider.GetByVat(vatNumber);
            // A missing subscription or one not Active gives false.
            return subscription?.SubscriptionState == B2BSubscriptionState.Active;
        }

        /// <summary>
        /// The history starts as Pending for the current user and terminal. Transmit records the
        /// local document's Guid in DocumentGuid. Integrate and Ignore record the incoming
        /// document's Guid and identifier in the External fields.
        /// </summary>
        private B2BDocumentOperationHistory GetOperationHistory(Entity entity, ItemTransactionDocument document, B2BDocumentOperationType operationType)
        {
            var history = new B2BDocumentOperationHistory
            {
                OperationDate = DateTime.Now,
                OperationId = operationType,
                StatusId = B2BDocumentOperationStatus.Pending,
                UserId = SystemSettings.CurrentUser.Id,
                TerminalId = IniFile.Terminal,
                EntityKeyId = entity.KeyId
            };

            if (operationType == B2BDocumentOperationType.Transmit)
            {
                history.DocumentGuid = document.Guid.ToString();
            }
            else
            {
                history.ExternalDocumentGuid = document.Guid.ToString();
                history.ExternalDocumentIdentifier = document.DocumentIdentifier;
            }

            return history;
        }
    }
}
