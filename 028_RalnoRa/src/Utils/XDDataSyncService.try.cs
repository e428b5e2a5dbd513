/*
 * Keeps the in-memory lists and dictionaries in GlobalVars in step across terminals by sending
 * each local create, update or delete to the others and applying the changes that arrive from
 * them. Local changes flow through OnCreate, OnUpdate and OnDelete, which wrap the entity in a
 * SyncMessage and hand it to the sync client. Incoming text reaches _server_MessageReceived from
 * the sync server and is parsed according to its message type. The same channel also carries
 * terminal checks: clone detection answered with a kill message, licence counting that can raise
 * the static ShutdownRequest event, and edition checks routed through NetworkMessageWatchList. In
 * the Shop program, some changes also start an external scheduler process through SyncScheduler,
 * and Dispose tears down the listening side together with the tracked sockets and threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime;
using System.Data;
using System.Timers;
using System.Net.NetworkInformation;


namespace RalnoRa.Utils {
    /// <summary>
    /// One instance owns both the sending client and the receiving server, so the terminal's
    /// outgoing and incoming sync traffic share its lifetime.
    /// </summary>
    public class XDDataSyncService : IDisposable, IDataOperationListener {
        /// <summary>
        /// The server receives messages from other terminals and the client sends to them. Both are
        /// picked by syncType in the constructor, and a field stays null if construction fails
        /// before it is set.
        /// </summary>
        private ISyncServer _server = null;
        private ISyncClient _client = null;

        /// <summary>
        /// Read once from the global configuration when the instance is created. As a field
        /// initializer it runs before the constructor body and outside its try, so
        /// GlobalVars.GlobalXConfigBE must already be loaded. A later XConfigBE sync replaces the
        /// global config but does not change this value.
        /// </summary>
        private SyncType syncType = (SyncType)GlobalVars.GlobalXConfigBE.OtherConfigurations.SyncType;

        public EventHandler<CheckEntityEditionArgs> CheckEntityEdition;

        /// <summary>
        /// Static, so a single subscriber list is shared by all instances. It is raised through
        /// OnShutdownRequest when too many licensed terminals answer, when a KillYourselfMessage
        /// arrives, or when a ResponseReceived status is true.
        /// </summary>
        public static event EventHandler<ShutdownRequestEventArgs> ShutdownRequest;

        /// <summary>
        /// SyncType.Database uses the Database client and server pair, and every other SyncType
        /// value uses the IP pair.
        /// </summary>
        public XDDataSyncService() {
            try {
                if (this.syncType == SyncType.Database) {
                    this._client = new DatabaseSyncClient();
                }
                else {
                    this._client = new IPSyncClient();
                }
                if (this.syncType == SyncType.Database) {
                    this._server = new DatabaseSyncServer();
                }
                else {
                    this._server = new IPSyncServer();
                }

                // Listening starts and the MessageReceived handler is attached before the client
                // broadcasts. Without the handler, received messages would never reach
                // _server_MessageReceived.
                this._server.StartListening();
                this._server.MessageReceived += new RalnoRa.Business.ServerHandlers.MessageReceivedHandler(_server_MessageReceived);

                this.BuildProvidersList();
                this._client.Broadcast();
            }
            catch (Exception ex) {
                // Any failure here is only written to the console. The instance is still returned,
                // holding whichever of _client and _server were set before the exception.
                Console.WriteLine("DataSync Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a CheckTerminalMessage to every terminal. Each terminal answers directly with a
        /// LicenceResponseMessage holding its licence number and terminal id, and
        /// _server_MessageReceived counts those answers in GlobalVars.TerminalsForLicence.
        /// </summary>
        public void CheckLicence() {
            CheckTerminalMessage message = new CheckTerminalMessage();
            this._client.SendMessage(message.MakeDeliverable());
        }

        /// <summary>
        /// A true Status raises a shutdown request with a fixed reason and a null sender. A false
        /// Status does nothing.
        /// </summary>
        private void message_ResponseReceived(object sender, ResponseReceivedEventArgs e) {
            if (e.Status) {
                OnShutdownRequest(null, new ShutdownRequestEventArgs("Too many terminals"));
            }
        }

        /// <summary>
        /// Raises the static ShutdownRequest event with the given sender and arguments. With no
        /// subscribers, the request is dropped silently.
        /// </summary>
        public static void OnShutdownRequest(object sender, ShutdownRequestEventArgs args) {
            if (RalnoRa.Utils.XDDataSyncService.ShutdownRequest != null) {
                RalnoRa.Utils.XDDataSyncService.ShutdownRequest(sender, args);
                return;
            }
        }

        private void BuildProvidersList() {
        }

        /// <summary>
        /// The types whose changes are sent to the other terminals: the ones this service applies
        /// when they come from them.
        /// </summary>
        public List<Type> GetTypesToListen() {
            // Every type here has its own branch in _server_MessageReceived;
            // KitchenWeightNotification is handled there as well but is not listed. A type added
            // here needs a branch there too, or its messages fall through to
            // SyncMessageInjectors.Inject.
            return new List<Type> {
                typeof(XConfigBE), typeof(XConfigTaxesBE), typeof(ItemEcoTax), typeof(ItemBE), typeof(ItemGroupBE), typeof(ItemBarcodeBE),
                typeof(ItemComplementBE), typeof(ItemCompositionBE), typeof(Entity), typeof(UserBE), typeof(LockedCardsBE), typeof(DocumentCurrencyBE),
                typeof(PaymentTypeBE), typeof(HappyHourBE), typeof(ItemUnitBE), typeof(BarPricesBE), typeof(SeriesDiscountBE), typeof(XConfigOfferSystemBE),
                typeof(BoardZoneBE), typeof(SaleZoneAreaObjectBE), typeof(ReasonsCancellationBE), typeof(ReportBE), typeof(BarcodeMaskBE),
                typeof(XConfigDocumentsSeriesBE), typeof(XConfigDocumentsTypesBE), typeof(AppointmentBE), typeof(SalesPromoBE), typeof(WarehouseBE),
                typeof(PointSystemSettings), typeof(UpdateItemsTaxesTask), typeof(AdvancedDiscount), typeof(KitchenWeightBE)
            };
        }

        /// <summary>
        /// Dispatches on the message type first and then, for a SyncMessage, on the type of the
        /// carried object. Most object branches follow one pattern: find the cached copy by its
        /// key, remove it, and add the received object unless the operation is Delete. So Create
        /// and Update both act as a replace, and a Delete of an unknown key changes nothing. A
        /// replaced object moves to the end of its list, except in the ItemBE branch, which puts it
        /// back at its old index.
        /// </summary>
        private void _server_MessageReceived(Type type, string msg) {
            BackgroundWorker bw = null;

            if (type == typeof(SyncMessage)) {
                var message = SyncMessage.Parse(msg);
                
                
                // The whole configuration is replaced with a clone of the received one, whatever
                // the operation. A payload that is not an XConfigBE is ignored.
                if (message.ObjectType.Equals(typeof(XConfigBE))) {   
                    var config = message.Object as XConfigBE;
                    if (config != null) {
                        GlobalVars.GlobalXConfigBE = config.Clone();
                        try{
                            // The session date is rebuilt from the received date plus the local
                            // time of day, with no zero padding. For example, month 3 and day 7
                            // produce "-3-7" in the middle, followed by a space and the current
                            // "HH:mm:ss" time. Convert.ToDateTime parses the string with the
                            // current culture. When parsing fails, the exception is logged and
                            // GlobalVars.SessionDate keeps its previous value, while the new
                            // configuration stays applied.
                            string strDate =   GlobalVars.GlobalXConfigBE.SessionDate.Year.ToString() + "-"
                                             + GlobalVars.GlobalXConfigBE.SessionDate.Month.ToString() + "-"
                                             + GlobalVars.GlobalXConfigBE.SessionDate.Day.ToString() + " "
                                             + System.DateTime.Now.ToString("HH:mm:ss");
                            GlobalVars.SessionDate = System.Convert.ToDateTime( strDate );
                        }catch(Exception ex){
                            Log.Write(ex);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(XConfigTaxesBE))) {
                    var entity = message.Object as XConfigTaxesBE;

                    if (entity != null) {
                        // Taxes are matched by Id and live only in the list, so no dictionary
                        // needs updating.
                        var entityTemp = GlobalVars.GlobalListTaxes.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListTaxes.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListTaxes.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(ItemEcoTax))) {
                    var entity = message.Object as ItemEcoTax;

                    if (entity != null) {
                        // Eco taxes are cached twice: in a list and in a dictionary keyed by
                        // KeyId. Both are cleared of the old entry before either gets the new one,
                        // so the dictionary Add below does not meet an existing key.
                        var entityTemp = GlobalVars.GlobalListItemEcoTax.FirstOrDefault(o => o.KeyId == entity.KeyId);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListItemEcoTax.Remove(entityTemp);
                        }

                        if (GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(entity.KeyId)) {
                            GlobalVars.GlobalDictionaryItemEcoTax.Remove(entity.KeyId);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListItemEcoTax.Add(entity);
                            GlobalVars.GlobalDictionaryItemEcoTax.Add(entity.KeyId, entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(ItemBE))) {
                    var entity = message.Object as ItemBE;

                    if (entity != null) {
                        // The index is kept so an updated item returns to the same position in
                        // GlobalVars.GlobalListItemBE. An item found at index 4 is removed there
                        // and inserted back at 4, while an unknown item gives -1 and is appended.
                        // A Delete leaves the index unused.
                        int itemInListIndex = GlobalVars.GlobalListItemBE.FindIndex(o => o.KeyId == entity.KeyId);
                        ItemBE entityTemp = null;
                        if (itemInListIndex >= 0) {
                            entityTemp = GlobalVars.GlobalListItemBE[itemInListIndex];
                        }
                        
                        //Item BE code auxiliary data 
                        ItemBarcodeBE itemTemp = null;

                        // The old item's barcode row and dictionary key are looked up by the
                        // barcode it had before this change. This way, a changed barcode does not
                        // leave the old code pointing at this item.
                        if (entityTemp != null) {
                            GlobalVars.GlobalListItemBE.Remove(entityTemp);

                            if (GlobalVars.GlobalDictionaryItems.ContainsKey(entityTemp.KeyId)) {
                                GlobalVars.GlobalDictionaryItems.Remove(entityTemp.KeyId);
                            }
                         
                            if (!string.IsNullOrEmpty(entityTemp.Barcode)) {
                                itemTemp = GlobalVars.GlobalListItemBarcodeBE.FirstOrDefault(o => o.Barcode == entityTemp.Barcode);

                                if (itemTemp != null) {
                                    GlobalVars.GlobalListItemBarcodeBE.Remove(itemTemp);
                                }

                                if (GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(entityTemp.Barcode)) {
                                    GlobalVars.GlobalDictionaryItemBarcodes.Remove(entityTemp.Barcode);
                                }
                            }
                        }

                        // Create and Update both add the item back, and only Delete leaves it out
                        // of the list, the dictionary and the barcode caches. The scheduler's item
                        // refresh after this block runs for every operation, Delete included.
                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            if (itemInListIndex >= 0) {
                                GlobalVars.GlobalListItemBE.Insert(itemInListIndex, entity);
                            } else {
                                GlobalVars.GlobalListItemBE.Add(entity);
                            }

                            // The dictionary was cleared of this KeyId above only when the item
                            // was found in the list. The ContainsKey check keeps Add from throwing
                            // when the key is already there.
                            if (!GlobalVars.GlobalDictionaryItems.ContainsKey(entity.KeyId)) {
                                GlobalVars.GlobalDictionaryItems.Add(entity.KeyId, entity);
                            }

                            // An item with a barcode gets a fresh ItemBarcodeBE built from its own
                            // fields, with Quantity 1, so the barcode lookups find it by that
                            // code. An item with no barcode gets no barcode row.
                            if (!string.IsNullOrEmpty( entity.Barcode)) {
                                itemTemp = new ItemBarcodeBE();
                                itemTemp.ItemKeyId = entity.KeyId;
                                itemTemp.Description = entity.Description;
                                itemTemp.Barcode = entity.Barcode;
                                itemTemp.BarcodeType = entity.BarcodeType;
                                itemTemp.Quantity = 1;
                                // The dictionary Add throws when the same barcode key is already
                                // present. The error is logged and handling goes on.
                                try {
                                    GlobalVars.GlobalListItemBarcodeBE.Add(itemTemp);
                                    GlobalVars.GlobalDictionaryItemBarcodes.Add(itemTemp.Barcode, itemTemp);
                                } catch (Exception ex) {
                                    Log.Write("Barcode DataSync Error!");
                                    Log.Write(ex);
                                }
                            }
                        }

                        /// SelteNorShop
                        SyncScheduler(SchedulerRefresh.Items);
                    }
                }
                else if (message.ObjectType.Equals(typeof(ItemGroupBE))) {
                    var entity = message.Object as ItemGroupBE;

                    if (entity != null) {
                        // Item groups are matched by Id and live only in the list.
                        var entityTemp = GlobalVars.GlobalListItemGroups.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListItemGroups.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                        	GlobalVars.GlobalListItemGroups.Add(entity);
						}
                    }
                }
                else if (message.ObjectType.Equals(typeof(ItemBarcodeBE))) {
                    var entity = message.Object as ItemBarcodeBE;

                    if (entity != null) {
                        ItemBarcodeBE entityTemp = null;

                        // Barcode rows are removed in two passes. A row with a positive id is
                        // first looked up by id, which catches a row whose barcode changed; then
                        // any row with the received barcode is removed, which also covers rows
                        // arriving without an id. For id 7 changing its code from A to B, the
                        // first pass drops the old A row and its dictionary key, and the second
                        // drops any other row holding B.
                        if (entity.id > 0) {
                            //remove by id
                            entityTemp = GlobalVars.GlobalListItemBarcodeBE.FirstOrDefault(o => o.id == entity.id);

                            if (entityTemp != null) {
                                GlobalVars.GlobalListItemBarcodeBE.Remove(entityTemp);

                                if (!string.IsNullOrEmpty(entityTemp.Barcode)) {
                                    GlobalVars.GlobalDictionaryItemBarcodes.Remove(entityTemp.Barcode.GetNormalizedBarcode());
                                }
                            }
                        }

                        //remove by barcode
                        entityTemp = GlobalVars.GlobalListItemBarcodeBE.FirstOrDefault(o => o.Barcode == entity.Barcode);

                        // Only the first list row with this exact barcode string is removed.
                        if (entityTemp != null) {
                            GlobalVars.GlobalListItemBarcodeBE.Remove(entityTemp);
                        }

                        // Dictionary keys are normalized with GetNormalizedBarcode, while the list
                        // lookups above compare the raw strings. Dictionary.Remove on a missing
                        // key just returns false.
                        if (!string.IsNullOrEmpty(entity.Barcode)) {
                            GlobalVars.GlobalDictionaryItemBarcodes.Remove(entity.Barcode.GetNormalizedBarcode());
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListItemBarcodeBE.Add(entity);

                            if (!string.IsNullOrEmpty(entity.Barcode)) {
                                // The indexer stores the row whether or not the key is present,
                                // whereas Add would throw on a duplicate key.
                                GlobalVars.GlobalDictionaryItemBarcodes[entity.Barcode.GetNormalizedBarcode()] = entity;
                            }
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(ItemComplementBE))) {                    
                    // Complements are rebuilt as a whole for any operation, and the payload is not
                    // read, so even a null object triggers the rebuild.
                    GlobalVars.BuildItemsComplements();
                }
                else if (message.ObjectType.Equals(typeof(ItemCompositionBE))) {                    
                    // Compositions are likewise rebuilt in full for any operation, without reading
                    // the payload.
                    GlobalVars.BuildItemsCompositions();
                }
                else if (message.ObjectType.Equals(typeof(Entity))) {
                    var entity = message.Object as Entity;

                    if (entity != null) {
                        // Clients are cached in a list and in a dictionary keyed by KeyId, and the
                        // dictionary entry is removed only when the list held the client. After
                        // the change, the scheduler's client view is refreshed for every
                        // operation, Delete included.
                        var entityTemp = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId == entity.KeyId);
                        
                        if (entityTemp != null) {
                            GlobalVars.GlobalListEntity.Remove(entityTemp);

                            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entityTemp.KeyId)) {
                                GlobalVars.GlobalDictionaryEntities.Remove(entityTemp.KeyId);
                            }
                        }
						
                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListEntity.Add(entity);
                            GlobalVars.GlobalDictionaryEntities.Add(entity.KeyId, entity);
                        }

                        /// SelteNorShop
                        SyncScheduler(SchedulerRefresh.Clients);
                    }
                }
                else if (message.ObjectType.Equals(typeof(UserBE))) {
                    var entity = message.Object as UserBE;

                    if (entity != null) {
                        // Employees are matched by Id. Any change, Delete included, also refreshes
                        // the scheduler's users.
                        var entityTemp = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListEmployee.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListEmployee.Add(entity);
                        }

                        /// SelteNorShop
                        SyncScheduler(SchedulerRefresh.Users);
                    }
                }
                else if (message.ObjectType.Equals(typeof(LockedCardsBE))) {
                    var entity = message.Object as LockedCardsBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListLockedCards.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListLockedCards.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListLockedCards.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(DocumentCurrencyBE))) {
                    var entity = message.Object as DocumentCurrencyBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalCurrencyList.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalCurrencyList.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalCurrencyList.Add(entity);
                        }
                    }
                }

                else if (message.ObjectType.Equals(typeof(PaymentTypeBE))) {
                    var entity = message.Object as PaymentTypeBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListPaymentType.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListPaymentType.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(HappyHourBE))) {
                    var entity = message.Object as HappyHourBE;

                    if (entity != null) {
                        var varTemp = GlobalVars.GlobalListHappyHour.FirstOrDefault(o => o.Id == entity.Id);

                        if (varTemp != null) {
                            GlobalVars.GlobalListHappyHour.Remove(varTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListHappyHour.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(ItemUnitBE))) {
                    var entity = message.Object as ItemUnitBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListItemUnit.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListItemUnit.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListItemUnit.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(BarPricesBE))) {
                    var entity = message.Object as BarPricesBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListBarPrices.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListBarPrices.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListBarPrices.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(SeriesDiscountBE))) {
                    var entity = message.Object as SeriesDiscountBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListSeriesDiscount.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListSeriesDiscount.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListSeriesDiscount.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(XConfigOfferSystemBE))) {
                    var entity = message.Object as XConfigOfferSystemBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListOfferBE.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListOfferBE.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListOfferBE.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(BoardZoneBE))) {
                    var entity = message.Object as BoardZoneBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListBoardZone.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListBoardZone.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListBoardZone.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(SaleZoneAreaObjectBE))) {
                    var entity = message.Object as SaleZoneAreaObjectBE;

                    if (entity != null) {
                        // SaleZoneAreaObjectBE objects are cached in GlobalVars.GlobalListBoardsBD
                        // and matched by Id.
                        var entityTemp = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListBoardsBD.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListBoardsBD.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(ReasonsCancellationBE))) {
                    var entity = message.Object as ReasonsCancellationBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListReasonsCancellation.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListReasonsCancellation.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListReasonsCancellation.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(ReportBE))) {
                    var entity = message.Object as ReportBE;

                    if (entity != null) {
                        if (GlobalVars.GlobalDicReportsBE != null) {
                            // Reports are keyed by name and terminal id joined by a comma. A
                            // report named "Sales" for terminal 2 is stored under "Sales,2", and
                            // the same name for another terminal is a separate entry.
                            if (GlobalVars.GlobalDicReportsBE.ContainsKey(entity.Name + "," + entity.TerminalId.ToString())) {
                                GlobalVars.GlobalDicReportsBE.Remove(entity.Name + "," + entity.TerminalId.ToString());
                            }
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            // The Add follows removal of the same key, so an update replaces the
                            // entry instead of throwing on a duplicate.
                            GlobalVars.GlobalDicReportsBE.Add(entity.Name + "," + entity.TerminalId.ToString(), entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(BarcodeMaskBE))) {
                    var entity = message.Object as BarcodeMaskBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalBarcodeMasksList.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalBarcodeMasksList.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalBarcodeMasksList.Add(entity);
                        }

                        // The list is re-sorted by MaskOrder after every change, because the new
                        // or replaced mask was appended at the end. OrderBy is stable, so masks
                        // with equal MaskOrder keep their relative order. The global then points
                        // at a new list, so code still holding the old list reference does not see
                        // the change.
                        GlobalVars.GlobalBarcodeMasksList =
                            GlobalVars.GlobalBarcodeMasksList
                            .OrderBy(o => o.MaskOrder)
                            .ToList();
                    }
                }
                else if (message.ObjectType.Equals(typeof(XConfigDocumentsSeriesBE))) {
                    var entity = message.Object as XConfigDocumentsSeriesBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListXConfigDocumentsSeries.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListXConfigDocumentsSeries.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(XConfigDocumentsTypesBE))) {
                    var entity = message.Object as XConfigDocumentsTypesBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListXConfigDocumentsTypes.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListXConfigDocumentsTypes.Add(entity);
                        }
                    }
                }                
                else if (message.ObjectType.Equals(typeof(AppointmentBE))) {

                    var entity = message.Object as AppointmentBE;

                    if (entity != null) {
                        // When the appointment list has not been loaded, it is left null and only
                        // the scheduler refresh runs.
                        if (GlobalVars.GlobalListAppointments != null) {
                            var entityTemp = GlobalVars.GlobalListAppointments.FirstOrDefault(o => o.Id == entity.Id);

                            if (entityTemp != null) {
                                GlobalVars.GlobalListAppointments.Remove(entityTemp);
                            }

                            if (message.Operation != SyncMessage.OperationType.Delete) {
                                GlobalVars.GlobalListAppointments.Add(entity);
                            }
                        }

                        /// SelteNorShop
                        SyncScheduler(SchedulerRefresh.Appointments);
                    }
                }                
                else if (message.ObjectType.Equals(typeof(SalesPromoBE))) {
                    var entity = message.Object as SalesPromoBE;

                    if (entity != null) {
                        // Promotions are reloaded in full whenever the payload is a SalesPromoBE,
                        // whatever the operation.
                        GlobalVars.LoadListPromos();
                    }
                }
                else if (message.ObjectType.Equals(typeof(WarehouseBE))) {
                    var entity = message.Object as WarehouseBE;

                    if (entity != null) {
                        var entityTemp = GlobalVars.GlobalListWarehouses.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            GlobalVars.GlobalListWarehouses.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListWarehouses.Add(entity);
                        }
                    }
                }                
                else if (message.ObjectType.Equals(typeof(PointSystemSettings))) {
                    var entity = message.Object as PointSystemSettings;

                    if (entity != null) {
                        // Point settings are likewise reloaded in full rather than patched from
                        // the payload.
                        GlobalVars.LoadPointConfigs();
                    }
                }
                else if (message.ObjectType.Equals(typeof(UpdateItemsTaxesTask))) {
                    var entity = message.Object as UpdateItemsTaxesTask;

                    if (entity != null) {
                    }
                }
                else if (message.ObjectType.Equals(typeof(AdvancedDiscount))) {
                    var entity = message.Object as AdvancedDiscount;

                    if (entity != null) {
                        // Before a discount leaves the list, the old object is passed to
                        // AdvancedDiscountManager.FreeFromCache, so the manager's cached copy goes
                        // with the list entry.
                        var entityTemp = GlobalVars.GlobalListAdvancedDiscounts.FirstOrDefault(o => o.Id == entity.Id);

                        if (entityTemp != null) {
                            AdvancedDiscountManager.FreeFromCache(entityTemp);
                            GlobalVars.GlobalListAdvancedDiscounts.Remove(entityTemp);
                        }

                        if (message.Operation != SyncMessage.OperationType.Delete) {
                            GlobalVars.GlobalListAdvancedDiscounts.Add(entity);
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(KitchenWeightBE))) {
                    Console.WriteLine("Received KitchenWeight.Sync is:" + GlobalVars.KitchenWeightReceiveNotifications.ToString());
                    // Kitchen weight changes are applied only while
                    // GlobalVars.KitchenWeightReceiveNotifications is set. Otherwise they are only
                    // written to the console and dropped.
                    if (GlobalVars.KitchenWeightReceiveNotifications) {
                        
                        var entity = message.Object as KitchenWeightBE;

                        if (entity != null) {
                            // Rows are matched by BodyGuid, and the loop stops at the first match,
                            // so at most one row is removed per message. The break ends the loop
                            // right after RemoveAt, so the shifted indexes are never walked.
                            for( int i = 0 ; i < GlobalVars.GlobalListKitchenWeight.Count; i++ ){
                                if(GlobalVars.GlobalListKitchenWeight[i].BodyGuid == entity.BodyGuid){
                                    GlobalVars.GlobalListKitchenWeight.RemoveAt( i );
                                    break;
                                }
                            }                            
                            
                            if (message.Operation != SyncMessage.OperationType.Delete) {
                                GlobalVars.GlobalListKitchenWeight.Add(entity);
                            }
                        }
                    }
                }
                else if (message.ObjectType.Equals(typeof(KitchenWeightNotification))) {                    
                    Console.WriteLine("Received KitchenWeight notification.Sync is:" + GlobalVars.KitchenWeightReceiveNotifications.ToString());
                    if (GlobalVars.KitchenWeightReceiveNotifications) {
                        var aux = message.Object as KitchenWeightNotification;
                        // The notification is passed on with this service as sender. A payload of
                        // another type reaches KitchenWeightNotify as null.
                        GlobalVars.KitchenWeightNotify(this, aux);
                    }
                }
                else {
                    // Any object type without a branch above is handed, with the parsed message,
                    // to SyncMessageInjectors.Inject.
                    RalnoRa.DataSync.SyncMessageInjectors.Inject(message);
                }
            }
            else if (type == typeof(AddMeMessage)) {
                // When NetworkSyncUtils.IsTerminalClone flags an AddMeMessage, a
                // KillYourselfMessage is sent back to that one terminal only. Otherwise nothing is
                // sent.
                var message = AddMeMessage.Parse(msg);
                
                if (NetworkSyncUtils.IsTerminalClone(message.Identifier)) {
                    KillYourselfMessage response = new KillYourselfMessage();
                    DeliverableMessage response_deliver = response.MakeDeliverable();
                    this._client.SendIndividualMessage(message.Identifier, response_deliver);
                }

            }
            else if (type == typeof(KillYourselfMessage)) {
                // A KillYourselfMessage shuts this terminal down through the static event. It uses
                // the message's override text when present, and the translated default text when
                // that text is null or empty.
                string overrideMessage = KillYourselfMessage.Parse(msg).OverrideMessage;
                RalnoRa.Utils.XDDataSyncService.OnShutdownRequest(this, new ShutdownRequestEventArgs(string.IsNullOrEmpty(overrideMessage) ? Language.Translate(32850) : overrideMessage));
            }
            else if (type == typeof(EntityCheckResponseMessage)) {
                // Answers to edition checks go to NetworkMessageWatchList, where OnCheckEdition
                // registered the outgoing check before sending it.
                EntityCheckResponseMessage response = EntityCheckResponseMessage.Parse(msg);
                NetworkMessageWatchList.ProcessResponse(response);
            }
            else if (type == typeof(CheckTerminalMessage)) {
                // Replies only to the asking terminal with this terminal's licence number and
                // terminal id. The asking terminal counts these answers in the
                // LicenceResponseMessage branch below.
                var message = CheckTerminalMessage.Parse(msg);

                LicenceResponseMessage response = new LicenceResponseMessage();
                response.Licence = SolroMex.Number;
                response.TerminalId = IniFile.Terminal;
                DeliverableMessage response_deliver = response.MakeDeliverable();

                this._client.SendIndividualMessage(message.Identifier, response_deliver);
            }
            else if (type == typeof(LicenceResponseMessage)) {
                var message = LicenceResponseMessage.Parse(msg);

                // Only answers carrying the same licence number, compared case-insensitively, are
                // added to GlobalVars.TerminalsForLicence.
                if (message.Licence.Equals(SolroMex.Number, StringComparison.InvariantCultureIgnoreCase)) {
                    GlobalVars.TerminalsForLicence.Add(message.TerminalId);
                }
                
                // The limit is checked on every answer, matching or not. With a count of 2 and
                // SolroMex.MaxTerminalNumber 3, the next added id brings Count to 3 and raises a
                // shutdown request with a fixed message.
                if (GlobalVars.TerminalsForLicence.Count >= SolroMex.MaxTerminalNumber) {
                    RalnoRa.Utils.XDDataSyncService.OnShutdownRequest(this, new ShutdownRequestEventArgs("Excedeu o numero de terminais."));
                }
            }
            else if (type == typeof(ReloadDataListMessage)) {
                var message = ReloadDataListMessage.Parse(msg);

                // The reload runs on a BackgroundWorker, off the thread that delivered the
                // message. Only Entity reloads are acted on, and any other type leaves the worker
                // with nothing to do.
                bw = new BackgroundWorker();
                bw.DoWork += (o, evt) => {
                    if (message.ObjectType == typeof(Entity)) {
                        GlobalVars.LoadListEntities();
                        GlobalVars.LoadExtraTablesDictionary();
                    }
                };
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Records the change through DataOperationsManager.OnCreate first, then broadcasts it as a
        /// Create SyncMessage. The first call and the message setup are outside the try, so their
        /// exceptions reach the caller, and a null entity throws at GetType. Failures while
        /// building or sending the message are only written to the console.
        /// </summary>
        public void OnCreate(object entity, bool ignoreSchedulerSync = false) {
            DataOperationsManager.OnCreate(entity);
            SyncMessage message = new SyncMessage();
            message.Object = entity;
            message.ObjectType = entity.GetType();
            message.Operation = SyncMessage.OperationType.Create;
            Console.WriteLine("DataSync Ini: OnCreate");
            try {
                DeliverableMessage response = message.MakeDeliverable();
                this._client.SendMessage(response);

                //SelteNorShop Sync
                if (!ignoreSchedulerSync && (SolroMex.XDProgram == RalnoRa.License.XDProg.Shop) && !GlobalVars.XDSpa) {

                    // Only users, items, clients and appointments refresh the scheduler; other
                    // types do not. Passing ignoreSchedulerSync true skips only this refresh,
                    // never the broadcast above.
                    Type type1 = entity.GetType();
                    if (type1.Equals(typeof(UserBE))) {
                        SyncScheduler(SchedulerRefresh.Users);
                    } else if (type1.Equals(typeof(ItemBE))) {
                        SyncScheduler(SchedulerRefresh.Items);
                    } else if (type1.Equals(typeof(Entity))) {
                        SyncScheduler(SchedulerRefresh.Clients);
                    } else if (type1.Equals(typeof(AppointmentBE))) {
                        SyncScheduler(SchedulerRefresh.Appointments);
                    }
				}
            }
            catch (Exception e) {
                Console.WriteLine("DataSyncError OnCreate: " + e.Message);
            }
        }

        /// <summary>
        /// Asks the other terminals to reload their list of the type; send errors are only logged.
        /// </summary>
        public void OnReloadDataList(Type objectType) {
            // Makes no DataOperationsManager call and no scheduler refresh. Receivers act on this
            // message only when the type is Entity.
            try {
                this._client.SendMessage(new ReloadDataListMessage(objectType).MakeDeliverable());
            }
            catch (Exception e) {
                Console.WriteLine("DataSyncError OnReloadDataList: " + e.Message);
            }
        }

        /// <summary>
        /// The one-argument form passes false, so the scheduler refresh stays on.
        /// </summary>
        public void OnCreate(object entity) {
            OnCreate(entity, false);
        }

        /// <summary>
        /// Sends a Create message only to servers whose DeviceType is exactly "Kitchen Display",
        /// using an ordinal, case-sensitive match and one individual send each. Unlike OnCreate, it
        /// records nothing through DataOperationsManager and refreshes no scheduler.
        /// </summary>
        public void OnCreateKitchen(object entity) {
            SyncMessage message = new SyncMessage();
            message.Object = entity;
            message.ObjectType = entity.GetType();
            message.Operation = SyncMessage.OperationType.Create;
            Console.WriteLine("DataSync Ini: OnCreateKitchen");
            try {
                DeliverableMessage response = message.MakeDeliverable();
                // ToList gives the loop a list of its own, so changes to the available servers
                // during the sends cannot break the foreach.
                List<ServerIdentifier> clientList =  NetworkSyncUtils.Connection.GetCopyOfAvailableServerList().ToList();

                foreach( ServerIdentifier client in clientList){
                    if(client.DeviceType == "Kitchen Display"){
                        this._client.SendIndividualMessage(client, response );
                    }
                }
            }
            catch (Exception e) {
                Console.WriteLine("DataSyncError OnCreateKitchen: " + e.Message);
            }
        }

        /// <summary>
        /// Reads change nothing, so nothing is sent to the other terminals.
        /// </summary>
        public void OnRead(object entity) {
        }

        /// <summary>
        /// Follows the same steps as OnCreate, with the Update operation. Receivers handle it as
        /// remove-then-add by key, replacing their cached copy with the sent object.
        /// </summary>
        public void OnUpdate(object entity, bool ignoreSchedulerSync = false) {
            DataOperationsManager.OnUpdate(entity);
            SyncMessage message = new SyncMessage();
            message.Object = entity;
            message.ObjectType = entity.GetType();
            message.Operation = SyncMessage.OperationType.Update;
            Console.WriteLine("DataSync Ini: OnUpdate");
            try {
                DeliverableMessage response = message.MakeDeliverable();
                this._client.SendMessage(response);

                //SelteNorShop Sync
                if (!ignoreSchedulerSync && (SolroMex.XDProgram == RalnoRa.License.XDProg.Shop) && !GlobalVars.XDSpa) {
                    
                    Type type1 = entity.GetType();
                    if (type1.Equals(typeof(UserBE))) {
                        SyncScheduler(SchedulerRefresh.Users);
                    } else if (type1.Equals(typeof(ItemBE))) {
                        SyncScheduler(SchedulerRefresh.Items);
                    } else if (type1.Equals(typeof(Entity))) {
                        SyncScheduler(SchedulerRefresh.Clients);
                    } else if (type1.Equals(typeof(AppointmentBE))) {
                        SyncScheduler(SchedulerRefresh.Appointments);
                    }
				}
            }
            catch (Exception e) {
                Console.WriteLine("DataSyncError OnCreate: " + e.Message);
            }
        }

        /// <summary>
        /// The one-argument form passes false, so the scheduler refresh stays on.
        /// </summary>
        public void OnUpdate(object entity) {
            OnUpdate(entity, false);
        }

        /// <summary>
        /// Follows the same steps as OnCreate, with the Delete operation. In the list and
        /// dictionary branches, receivers remove their cached copy by key and add nothing back.
        /// </summary>
        public void OnDelete(object entity, bool ignoreSchedulerSync = false) {
            DataOperationsManager.OnDelete(entity);
            SyncMessage message = new SyncMessage();
            message.Object = entity;
            message.ObjectType = entity.GetType();
            message.Operation = SyncMessage.OperationType.Delete;
            Console.WriteLine("DataSync Ini: OnDelete");
            try {
                DeliverableMessage response = message.MakeDeliverable();
                this._client.SendMessage(response);

                //SelteNorShop Sync
                if (!ignoreSchedulerSync && (SolroMex.XDProgram == RalnoRa.License.XDProg.Shop) && !GlobalVars.XDSpa) {
                    
                    Type type1 = entity.GetType();
                    if (type1.Equals(typeof(UserBE))) {
                        SyncScheduler(SchedulerRefresh.Users);
                    } else if (type1.Equals(typeof(ItemBE))) {
                        SyncScheduler(SchedulerRefresh.Items);
                    } else if (type1.Equals(typeof(Entity))) {
                        SyncScheduler(SchedulerRefresh.Clients);
                    } else if (type1.Equals(typeof(AppointmentBE))) {
                        SyncScheduler(SchedulerRefresh.Appointments);
                    }
				}
            }
            catch (Exception e) {
                Console.WriteLine("DataSyncError OnCreate: " + e.Message.ToString());
            }
        }

        /// <summary>
        /// The one-argument form passes false, so the scheduler refresh stays on.
        /// </summary>
        public void OnDelete(object entity) {
            OnDelete(entity, false);
        }


        #region IDisposable Members

        /// <summary>
        /// When IniFile.DbType is DbTypes.MYSQL, a ShutdownMessage is broadcast first; then
        /// listening stops and the connections tracked by NetworkSyncUtils are shut. An exception
        /// from the broadcast or StopListening skips all the closing below and is only written to
        /// the console.
        /// </summary>
        public void Dispose() {            
            try{
                if(IniFile.DbType == DbTypes.MYSQL){
                    // Send shutdown message to all clients
                    this._client.SendMessage(new ShutdownMessage().MakeDeliverable());
                }
                this._server.StopListening();
                List<Thread> threadList = NetworkSyncUtils.GetThreadList();
                List<NetworkStream> streamList = NetworkSyncUtils.GetStreamList();
                List<TcpClient> clientList = NetworkSyncUtils.GetClientList();
                // Each stream, client and thread is handled in its own try with an empty catch, so
                // one failure does not stop the rest. Streams are closed before the TcpClients,
                // and threads are aborted last.
                foreach (NetworkStream mystream in streamList) {
                    try {
                        mystream.Close();
                    } catch {
                    }
                }
                foreach (TcpClient client in clientList) {
                    try {
                        client.Close();
                    } catch {
                    }
                }
                // On .NET Core and later, Thread.Abort throws PlatformNotSupportedException, which
                // the empty catch swallows.
                foreach (Thread myThread in threadList) {
                    try {
                        myThread.Abort();
                    } catch{
                    }
                }
            }catch(Exception e){
                Console.WriteLine("Mensagem:" + e.Message);
            }
        }

        #endregion
        
        /// <summary>
        /// The message is registered in NetworkMessageWatchList against the current
        /// AvailableServers before it is sent. That way, the EntityCheckResponseMessage answers
        /// handled in _server_MessageReceived find it waiting.
        /// </summary>
        public void OnCheckEdition(EntityCheckMessage message) {
            NetworkMessageWatchList.WatchMessage(NetworkSyncUtils.Connection.AvailableServers, message);
            DeliverableMessage response = message.MakeDeliverable();
            this._client.SendMessage(response);
        }

       
        //SelteNorShop Sync
		public void SyncScheduler(SchedulerRefresh refreshType) {            
		    // Only the Shop program starts the external refresh; in every other program the call
		    // returns at once.
		    if (SolroMex.XDProgram != RalnoRa.License.XDProg.Shop) {
		        return;
		    }

			try{

				// The argument is "XDREFRESH" followed by the enum name, so SchedulerRefresh.Items
				// gives "XDREFRESH Items".
				string parameters = "XDREFRESH " + refreshType.ToString();
				// The executable path is fixed, built under Constant.GetApplicationPath() with
				// Path.Combine.
				string full_path = System.IO.Path.Combine( Constant.GetApplicationPath(), "bin", "SelteNor", "SelteNor.exe");
                ProcessStartInfo oInfo = new ProcessStartInfo(full_path, parameters);
                oInfo.WindowStyle = ProcessWindowStyle.Maximized;
                // Every call starts a new maximized process and does not wait for it. A missing
                // executable or a failed start throws, and the error is written to the console and
                // logged.
                Process.Start( oInfo );

			}catch(Exception e){
				Console.WriteLine("SchedulerSyncError:" + e.Message);
				RalnoRa.Utils.Log.Write(e);
			}

		}
		
    }
}
