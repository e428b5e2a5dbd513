/*
 * Connects the application to a Prestashop shop through its web service. It keeps saved connection
 * settings and a PrestashopManager built from them, lets the user edit and test those settings in
 * a dialog, fetches orders, and pushes item data to the shop. Every public operation first passes
 * canRun, which refuses while an earlier sync process under the shared static id is still running.
 * The order and sync calls then also require a manager and a successful live connection check.
 * SyncItems only prepares and starts a BackgroundProcess: SyncItemsWork does the work as a chain
 * of steps, each gated on the previous result, and SyncItemsCompleted records a sync timestamp
 * afterward.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.Business.Prestashop;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Plugins;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// Implements IOnlineShopClient for Prestashop. An instance holds one settings object and one
    /// manager, while the background process id is shared by all instances.
    /// </summary>
    public class PrestashopClient : IOnlineShopClient
    {
        /// <summary>
        /// The service id is the class name taken through typeof, so it always matches the type
        /// name.
        /// </summary>
        private static String _serviceId = typeof(PrestashopClient).Name;
        private static String _description = "Prestashop";
        /// <summary>
        /// Allowed URL schemes. The first entry is the fallback when saved settings hold a protocol
        /// outside this list, and checkSettings rejects any other value.
        /// </summary>
        private static List<String> _protocols = new List<String>() { "http", "https" };
        /// <summary>
        /// Null until settings are loaded or accepted in the dialog. While it is null no manager
        /// exists, and checkConfiguration blocks orders and sync.
        /// </summary>
        private PrestashopSettings? _settings = null;
        private PrestashopManager? _manager = null;
        /// <summary>
        /// Static, so every instance checks and registers the same sync process. canRun swaps in a
        /// new Guid once that process has finished, which lets a fresh process be registered.
        /// </summary>
        private static Guid _backgroundId = Guid.NewGuid();

        public PrestashopClient()
        {
            // Loads the saved settings by their two config ids; null means nothing has been saved
            // yet.
            _settings = ConfigHelper.Load<PrestashopSettings>(PrestashopSettings.IConfigId, PrestashopSettings.IConfigSecondaryId, true);

            // Only when nothing was saved and a debugger is attached are fixed settings filled in,
            // so a debug session can reach a shop without going through the dialog.
            if (_settings == null && System.Diagnostics.Debugger.IsAttached)
            {
                _settings = new PrestashopSettings()
                {
                    WebsiteUrl = "shop.example/prestashop",
                    Protocol = "http",
                    Apikey = "YOUR_PRESTASHOP_API_KEY_32CHARS_"
                };
            }

            // Builds the manager only when settings exist; otherwise _manager stays null.
            createManager();
        }

        public String ServiceId { get => _serviceId; }
        public String Description { get => _description; }

        /// <summary>
        /// Callers read these flags: this client needs the configuration dialog, supports
        /// date-range order fetches and supports item sync.
        /// </summary>
        public Boolean NeedsConfiguration => true;

        public Boolean CanSyncByDate => true;

        public Boolean CanSyncItems => true;

        public void AcknowledgeOrder(OnlineShopOrder order, Guid documentGuid) { }

        /// <summary>
        /// Fetches orders filtered by the configured state. It returns null when a check fails,
        /// after that check has shown its own message, or when the manager returns null.
        /// </summary>
        public List<OnlineShopOrder>? GetOrders()
        {
            if (canRun() && checkConfiguration() && checkConnection())
            {
                // Adds TLS 1.2 to the process-wide allowed protocols without removing those
                // already enabled, before any call reaches the shop.
                ServicePointManager.SecurityProtocol |=
                    SecurityProtocolType.Tls12;

                // A state id of zero or less means no filter and passes an empty string; a state
                // id of 3 becomes "3".
                var orderFilter = _settings!.OrderStateId > 0 ? _settings!.OrderStateId.ToString() : String.Empty;
                var orders = _manager!.GetOrders(orderFilter);

                if (orders == null)
                {
                    return null;
                }

                return orders.ToOnlineShopOrders(_manager);
            }

            return null;
        }

        /// <summary>
        /// Same flow as the parameterless GetOrders, except that the manager also limits results to
        /// the given date range.
        /// </summary>
        public List<OnlineShopOrder>? GetOrders(DateTime startDate, DateTime endDate)
        {
            if (canRun() && checkConfiguration() && checkConnection())
            {
                ServicePointManager.SecurityProtocol |=
                    SecurityProtocolType.Tls12;

                var orderFilter = _settings!.OrderStateId > 0 ? _settings!.OrderStateId.ToString() : String.Empty;
                var orders = _manager!.GetOrders(startDate, endDate, orderFilter);

                if (orders == null)
                {
                    return null;
                }

                return orders.ToOnlineShopOrders(_manager);
            }

            return null;
        }

        /// <summary>
        /// Shows the settings dialog and, on acceptance, validates, stores and applies the new
        /// values. Nothing happens while a sync process is still running.
        /// </summary>
        public void ShowConfiguration(Object parent)
        {
            if (canRun())
            {
                var result = false;

                // Edits a clone so the live settings stay untouched if the dialog is cancelled or
                // the input fails validation.
                var tmp = _settings == null ? new PrestashopSettings() : _settings.Clone();
                // A saved protocol outside the list would match no option, so it falls back to the
                // first entry, "http".
                if (!_protocols.Contains(tmp.Protocol))
                {
                    tmp.Protocol = _protocols[0];
                }

                // Dialog items are keyed by property name. Both the connection-test action and the
                // read-back after the dialog look items up through these keys.
                var values = new Dictionary<String, DataRequestItem>();
                values.Add(nameof(tmp.WebsiteUrl), new RequestItem<String>(Language.Translate(43275), tmp.WebsiteUrl) { CaptionPosition = LabelPosition.Left });
                values.Add(nameof(tmp.Protocol), new RequestItemOptions<String>(Language.Translate(43278), tmp.Protocol, _protocols) { CaptionPosition = LabelPosition.Left });
                // The API key item carries an action button that tests the connection with the
                // values currently typed in the dialog, not with the saved ones.
                values.Add(nameof(tmp.Apikey), new RequestItem<String>(Language.Translate(43279), tmp.Apikey) 
                { 
                    CaptionPosition = LabelPosition.Left,
                    Template = ItemTemplate.UIEditorWithAction,
                    Action = new Action<BaseRequestItem, Dictionary<Guid, Object>>((item, items) =>
                    {
                        // Captured by both worker handlers: DoWork sets it from validation or from
                        // the connection check, and RunWorkerCompleted reads it to choose which
                        // message to show.
                        String error = null;
                        var waiting = MessageDispatcher.ShowWaitingDialog(Language.Translate(43281), true);
                        // The test runs on a BackgroundWorker while the waiting dialog is
                        // displayed.
                        var bw = new BackgroundWorker();
                        bw.DoWork += (a, b) => 
                        {
                            // The items argument maps item Ids to current editor values, so each
                            // dialog item's Id reads what the user has entered so far.
                            var idSiteUrl = items[values[nameof(tmp.WebsiteUrl)].Id];
                            var idProtocol = items[values[nameof(tmp.Protocol)].Id];
                            var idApiKey = items[values[nameof(tmp.Apikey)].Id];

                            // A connection is tried only when the entered values pass the same
                            // validation used on save; otherwise error already holds the
                            // validation message.
                            if (checkSettings(idSiteUrl, idProtocol, idApiKey, out error))
                            {
                                var settings = new PrestashopSettings()
                                {
                                    WebsiteUrl = items[values[nameof(tmp.WebsiteUrl)].Id].ToString(),
                                    Protocol = items[values[nameof(tmp.Protocol)].Id].ToString(),
                                    Apikey = items[values[nameof(tmp.Apikey)].Id].ToString()
                                };

                                ServicePointManager.SecurityProtocol |=
                                    SecurityProtocolType.Tls12;

                                // The boolean result is discarded; success is judged only by
                                // whether error is empty afterward.
                                PrestashopManager.CheckConnection(buildUrl(settings.Protocol, settings.WebsiteUrl), settings.Apikey, String.Empty, out error);
                            }
                        };
                        bw.RunWorkerCompleted += (a, b) => 
                        {
                            // Closes the waiting dialog first, cancelling it only if it was not
                            // already cancelled, then disposes it.
                            if (waiting != null)
                            {
                                if (!waiting.IsCancellationRequested)
                                {
                                    waiting.Cancel();
                                }
                                waiting.Dispose();
                                waiting = null;
                            }

                            // An empty error means validation and the connection check both
                            // succeeded.
                            if (String.IsNullOrEmpty(error))
                            {
                                MessageDispatcher.Show(Language.Translate(43285), Language.Translate(32275), MessageButton.OK, MessageImage.Information);
                            }
                            else
                            {
                                MessageDispatcher.Show(error, Language.Translate(32275), MessageButton.OK, MessageImage.Exclamation);
                            }
                        };
                        bw.RunWorkerAsync();
                    })
                });
                values.Add(nameof(tmp.UseObsAsDescription), new RequestItem<Boolean>(Language.Translate(43289), tmp.UseObsAsDescription) { CaptionPosition = LabelPosition.Left });
                values.Add(nameof(tmp.UseFamilyAsCategory), new RequestItem<Boolean>(Language.Translate(43290), tmp.UseFamilyAsCategory) { CaptionPosition = LabelPosition.Left });
                values.Add(nameof(tmp.SendImages), new RequestItem<Boolean>(Language.Translate(43291), tmp.SendImages) { CaptionPosition = LabelPosition.Left });
                values.Add(nameof(tmp.UpdateDescription), new RequestItem<Boolean>(Language.Translate(43294), tmp.UpdateDescription) { CaptionPosition = LabelPosition.Left });
                values.Add(nameof(tmp.UpdatePrice), new RequestItem<Boolean>(Language.Translate(43297), tmp.UpdatePrice) { CaptionPosition = LabelPosition.Left });
                values.Add(nameof(tmp.UpdateImages), new RequestItem<Boolean>(Language.Translate(43299), tmp.UpdateImages) { CaptionPosition = LabelPosition.Left });
                values.Add(nameof(tmp.UpdateFamilyAsCategory), new RequestItem<Boolean>(Language.Translate(45662), tmp.UpdateFamilyAsCategory) { CaptionPosition = LabelPosition.Left });
                values.Add(nameof(tmp.OrderStateId), new RequestItem<Int32>(Language.Translate(46870), tmp.OrderStateId) { CaptionPosition = LabelPosition.Left });

                // Three groups are shown: connection fields, product sync options, and the order
                // state filter.
                var items = new RequestItemGroup[]
                {
                    new RequestItemGroup(Language.Translate(43300))
                    {
                        Orientation = ItemGroupOrientation.Vertical,
                        AllowGroupActivation = false,
                        Content = new List<BaseRequestItem>()
                        {
                            values[nameof(tmp.WebsiteUrl)],
                            values[nameof(tmp.Protocol)],
                            values[nameof(tmp.Apikey)]
                        }
                    },
                    new RequestItemGroup(Language.Translate(43301))
                    {
                        Orientation = ItemGroupOrientation.Vertical,
                        AllowGroupActivation = false,
                        Content = new List<BaseRequestItem>()
                        {
                            values[nameof(tmp.UseObsAsDescription)],
                            values[nameof(tmp.UseFamilyAsCategory)],
                            values[nameof(tmp.SendImages)],
                            values[nameof(tmp.UpdateDescription)],
                            values[nameof(tmp.UpdatePrice)],
                            values[nameof(tmp.UpdateImages)],
                            values[nameof(tmp.UpdateFamilyAsCategory)]
                        }
                    },
                    new RequestItemGroup(Language.Translate(46869))
                    {
                        Orientation = ItemGroupOrientation.Vertical,
                        AllowGroupActivation = false,
                        Content = new List<BaseRequestItem>()
                        {
                            values[nameof(tmp.OrderStateId)]
                        }
                    }
                };
                // Any exception from the dialog is treated like a cancel, so the settings do not
                // change.
                try
                {
                    result = MessageDispatcher.RequestData(Language.Translate(43302), items);
                }
                catch
                {
                    result = false;
                }

                if (result)
                {
                    String error;
                    // The raw dialog values are validated again, because the user may accept the
                    // dialog without having run the connection test.
                    if (checkSettings(values[nameof(tmp.WebsiteUrl)].Value, values[nameof(tmp.Protocol)].Value, values[nameof(tmp.Apikey)].Value, out error))
                    {
                        tmp.WebsiteUrl = values[nameof(tmp.WebsiteUrl)].Value.ToString();
                        tmp.Protocol = values[nameof(tmp.Protocol)].Value.ToString();
                        tmp.Apikey = values[nameof(tmp.Apikey)].Value.ToString();
                        tmp.UseObsAsDescription = Convert.ToBoolean(values[nameof(tmp.UseObsAsDescription)].Value);
                        tmp.UseFamilyAsCategory = Convert.ToBoolean(values[nameof(tmp.UseFamilyAsCategory)].Value);
                        tmp.SendImages = Convert.ToBoolean(values[nameof(tmp.SendImages)].Value);
                        tmp.UpdateDescription = Convert.ToBoolean(values[nameof(tmp.UpdateDescription)].Value);
                        tmp.UpdatePrice = Convert.ToBoolean(values[nameof(tmp.UpdatePrice)].Value);
                        tmp.UpdateImages = Convert.ToBoolean(values[nameof(tmp.UpdateImages)].Value);
                        tmp.UpdateFamilyAsCategory = Convert.ToBoolean(values[nameof(tmp.UpdateFamilyAsCategory)].Value);
                        tmp.OrderStateId = Convert.ToInt32(values[nameof(tmp.OrderStateId)].Value);

                        // Only when something changed is the new object adopted, the manager
                        // rebuilt with the new URL and key, and the config saved. An unchanged
                        // dialog touches nothing.
                        if (!tmp.IsEqual(_settings!))
                        {
                            _settings = tmp;
                            createManager();
                            ConfigHelper.Save(_settings.Id, _settings.SecondaryId, _settings, true);
                        }
                    }
                    else
                    {
                        // Shows the validation error embedded in a translated message.
                        MessageDispatcher.Show(Language.Translate(43338, new string[] { error }), Language.Translate(32275), MessageButton.OK, MessageImage.Exclamation);
                    }
                }
            }
        }

        /// <summary>
        /// Starts an item sync as a background process after the run, configuration and connection
        /// checks. A null or empty list only shows a message.
        /// </summary>
        public void SyncItems(List<ItemBE> items, OnlineShopIntegrationSettings settings)
        {
            if (canRun() && checkConfiguration() && checkConnection())
            {
                if (items != null && items.Count > 0)
                {
                    // Discontinued items are dropped before the steps are counted, and the
                    // background work receives this filtered list.
                    items = items.Where(item => !item.Discontinued).ToList();
                    // The step count must match the steps SyncItemsWork advances through. There
                    // are six unconditional steps, two attribute steps when that licence module is
                    // active and any item has attributes, one for categories and one for images.
                    // With every option on that gives 10, and a step's description then reads like
                    // "3/10".
                    var maxProgress = 6;
                    if (SolroMex.IsModuleActive((LicenseModules)72) && items.Exists(x => x.AttributeInfo.HasAttributes))
                    {
                        maxProgress = maxProgress + 2;
                    }
                    if (_settings!.UseFamilyAsCategory)
                    {
                        maxProgress++;
                    }
                    if (_settings!.SendImages)
                    {
                        maxProgress++;
                    }

                    // The process is registered under the shared static id, which is how canRun
                    // later detects it as still running.
                    var bp = new BackgroundProcess(_backgroundId, SyncItemsWork, SyncItemsCompleted)
                    {
                        Name = Language.Translate(43301),
                        Description = Language.Translate(43344),
                        MaxProgress = maxProgress,
                        AllowLog = true,
                        AllowCancelation = true
                    };

                    BackgroundProcessManager.Register(bp);
                    // The work receives the filtered items and the integration settings packed in
                    // one tuple.
                    bp.Start(new Tuple<List<ItemBE>, OnlineShopIntegrationSettings>(items, settings), !settings.SilentMode);
                }
                else
                {
                    MessageDispatcher.Show(Language.Translate(43345), Language.Translate(32275), MessageButton.OK, MessageImage.Information);
                }
            }
        }

        /// <summary>
        /// Validates connection input in a fixed order and stops at the first problem, putting its
        /// translated message in error. It returns true only when error stays empty.
        /// </summary>
        private bool checkSettings(Object? siteUrl, Object? protocol, Object? apiKey, out String error)
        {
            error = null;

            if (siteUrl == null || String.IsNullOrEmpty(siteUrl.ToString()))
            {
                error = Language.Translate(43351);
            }
            else if (siteUrl != null && siteUrl.ToString().StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                error = Language.Translate(43356);
            }
            else if (protocol == null || String.IsNullOrEmpty(protocol.ToString()))
            {
                error = Language.Translate(43358);
            }
            else if (!_protocols.Contains(protocol.ToString()))
            {
                error = Language.Translate(43359);
            }
            else if (apiKey == null || String.IsNullOrEmpty(apiKey.ToString()))
            {
                error = Language.Translate(43360);
            }
            else if (apiKey!.ToString().Length != 32)
            {
                error = Language.Translate(43363);
            }

            return String.IsNullOrEmpty(error);
        }

        private String buildUrl(String protocol, String siteUrl)
        {
            String result = protocol + "://" + siteUrl;

            if (siteUrl.EndsWith("/"))
            {
                result = result + "api";
            }
            else
            {
                result = result + "/api";
            }

            return result;
        }

        /// <summary>
        /// Shows an error and returns false when there is no manager, which only happens while no
        /// settings exist.
        /// </summary>
        private Boolean checkConfiguration()
        {
            if (_manager == null)
            {
                MessageDispatcher.Show(Language.Translate(43366), Language.Translate(32275), MessageButton.OK, MessageImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tests the saved URL and key against the shop and shows the returned error when the check
        /// fails. The result gates both order fetching and sync.
        /// </summary>
        private Boolean checkConnection()
        {
            ServicePointManager.SecurityProtocol |=
                SecurityProtocolType.Tls12;

            String? error;
            var result = PrestashopManager.CheckConnection(buildUrl(_settings!.Protocol, _settings!.WebsiteUrl), _settings!.Apikey, String.Empty, out error);

            if (!result)
            {
                MessageDispatcher.Show(error, Language.Translate(43370), MessageButton.OK, MessageImage.Exclamation);
            }

            return result;
        }

        /// <summary>
        /// Replaces the manager with one built from the current settings, so _settings must be
        /// assigned first, as ShowConfiguration does.
        /// </summary>
        private void createManager()
        {
            if (_settings != null)
            {
                _manager = new PrestashopManager(buildUrl(_settings!.Protocol, _settings!.WebsiteUrl), _settings!.Apikey, String.Empty);
            }
        }

        /// <summary>
        /// Allows a new operation unless the registered sync process exists and has not finished. A
        /// finished process triggers a new id, so the next BackgroundProcess registers under a
        /// fresh id instead of the old one.
        /// </summary>
        private Boolean canRun()
        {
            if (BackgroundProcessManager.Exists(_backgroundId))
            {
                if (BackgroundProcessManager.GetProcess(_backgroundId)!.Status == ProcessStatus.Finish)
                {
                    _backgroundId = Guid.NewGuid();
                    return true;
                }
                else
                {
                    MessageDispatcher.Show(Language.Translate(43373), Language.Translate(32275), MessageButton.OK, MessageImage.Exclamation);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the sync as a series of steps. It reads the shop languages, optionally matches
        /// categories and attributes, fetches all shop products, sorts items into inserts and
        /// updates, and inserts new products and their attributes. It then updates stock, uploads
        /// images and updates products. A step runs only while result is true, so the first failure
        /// skips every later step, and a pending cancellation logs a message and returns before the
        /// next step.
        /// </summary>
        private void SyncItemsWork(Object sender, ProcessEventArgs e)
        {
            // Ignores calls that do not come from a BackgroundProcess carrying the tuple built in
            // SyncItems.
            if (!(sender is BackgroundProcess) || e.Argument == null || !(e.Argument is Tuple<List<ItemBE>, OnlineShopIntegrationSettings>)) return;

            ServicePointManager.SecurityProtocol |=
                SecurityProtocolType.Tls12;

            var bp = (BackgroundProcess)sender;
            var settings = ((Tuple<List<ItemBE>, OnlineShopIntegrationSettings>)e.Argument).Item2;

            // Missing integration settings end the work with a log entry.
            if (settings == null)
            {
                bp.AddLog(Language.Translate(43375));
                return;
            }
            if (e.CancellationPending)
            {
                bp.AddLog(Language.Translate(43376));
                return;
            }

            var progress = 0;
            Boolean result = true;
            // These are filled by the steps below and passed on to later ones. Values that belong
            // to optional steps stay null when their step does not run.
            HashSet<Int64>? languageIds = null;
            var items = ((Tuple<List<ItemBE>, OnlineShopIntegrationSettings>)e.Argument).Item1;
            Dictionary<Int32, Int64>? category_dic = null;
            Tuple<Dictionary<Int64, Tuple<Int32, Int32>>, Dictionary<Int32, Dictionary<Int32, Int64>>>? attributes_dic = null;

            if (e.CancellationPending)
            {
                bp.AddLog(Language.Translate(43376));
                return;
            }

            // The process value receives the count before the increment, while the description
            // shows it after, so the first step displays as 1 of MaxProgress.
            bp.UpdateCurrentProcessValue(progress++);
            bp.ProgressDescription = progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43379);//"Find all stores languages"
            bp.AddLog(bp.ProgressDescription);

            // The language ids are passed to every later step that builds categories, attributes
            // or products.
            result = _manager!.GetLanguagesIds(out languageIds);

            bp.AddLog(result ? Language.Translate(43381) : Language.Translate(43382));

            // The category step runs only when families are used as categories; otherwise
            // category_dic stays null for the conversions below.
            if (result && _settings!.UseFamilyAsCategory)
            {
                if (e.CancellationPending)
                {
                    bp.AddLog(Language.Translate(43376));
                    return;
                }

                bp.UpdateCurrentProcessValue(progress++);
                bp.ProgressDescription = progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43385); //"Find all categories";
                bp.AddLog(bp.ProgressDescription);

                String? error = null;
                try
                {
                    // Matches item families to shop categories and fills category_dic, passing the
                    // UpdateFamilyAsCategory option along. An exception counts as a failed step.
                    result = _manager!.CheckCategories(items, languageIds, _settings.UpdateFamilyAsCategory, out category_dic, out error);
                }
                catch
                {
                    result = false;
                }
                bp.AddLog(result ? Language.Translate(43381) : Language.Translate(43382));
            }
            // Uses the same licence check and attribute test as SyncItems, so this step is one of
            // the two counted for attributes in MaxProgress.
            if (result && SolroMex.IsModuleActive((LicenseModules)72) && items.Exists(x => x.AttributeInfo.HasAttributes))
            {
                if (e.CancellationPending)
                {
                    bp.AddLog(Language.Translate(43376));
                    return;
                }

                bp.UpdateCurrentProcessValue(progress++);
                bp.ProgressDescription = progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43387); //"Find all attributes";
                bp.AddLog(bp.ProgressDescription);

                String? error = null;
                try
                {
                    // attributes_dic is used twice later: its second map when inserting item
                    // attributes, and the whole value for stock updates.
                    result = _manager!.CheckAttributes(languageIds, out error, out attributes_dic);
                }
                catch
                {
                    result = false;
                }

                // A manager error message is logged in place of the generic success or failure
                // text.
                if (!String.IsNullOrEmpty(error))
                {
                    bp.AddLog(error);
                }
                else
                {
                    bp.AddLog(result ? Language.Translate(43381) : Language.Translate(43382));
                }
            }

            HashSet<String>? refs = null;
            Dictionary<String, Bukimedia.PrestaSharp.Entities.product>? products = null;
            if (result)
            {
                if (e.CancellationPending)
                {
                    bp.AddLog(Language.Translate(43376));
                    return;
                }

                bp.UpdateCurrentProcessValue(progress++);
                bp.ProgressDescription = progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43396);//"Get all products from Prestashop";
                bp.AddLog(bp.ProgressDescription);
                try
                {
                    // Returns the shop products keyed by reference, together with refs, a set of
                    // references that the next step reports as not syncable.
                    products = _manager.GetAllProducts(out refs);
                }
                catch
                {
                    result = false;
                }
                if (result)
                {
                    // A null product map without an exception still counts as a failure, with its
                    // own log message.
                    if (products == null)
                    {
                        bp.AddLog(Language.Translate(43399));
                        result = false;
                    }
                    else
                    {
                        bp.AddLog(Language.Translate(43381));
                    }
                }
                else
                {
                    bp.AddLog(Language.Translate(43382));
                }
            }

            // insert collects items not yet in the shop, update collects shop products to send
            // back, and updates maps each shop product id to its item key for the image step.
            var insert = new List<ItemBE>();
            var update = new List<Bukimedia.PrestaSharp.Entities.product>();
            var updates = new Dictionary<Int64, String>();
            if (result)
            {
                if (e.CancellationPending)
                {
                    bp.AddLog(Language.Translate(43376));
                    return;
                }

                bp.UpdateCurrentProcessValue(progress++);
                bp.ProgressDescription = progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43414,
                    new string[] { _settings.SendImages ? Language.Translate(43416) : String.Empty });//"Check for products updates", take a moment...
                bp.AddLog(bp.ProgressDescription);

                var removals = new HashSet<String>();
                try
                {
                    foreach (var item in items)
                    {
                        if (e.CancellationPending)
                        {
                            bp.AddLog(Language.Translate(43376));
                            return;
                        }

                        // Items whose key is in refs are only listed as not syncable, items found
                        // in the shop map are update candidates, and all others are inserted. A
                        // shop product without an id is skipped entirely.
                        if (refs.Contains(item.KeyId))
                        {
                            removals.Add(item.KeyId);
                        }
                        else if (products.ContainsKey(item.KeyId))
                        {
                            if (products[item.KeyId].id.HasValue)
                            {
                                // Every existing product with an id goes into updates even when
                                // its data is not re-sent, so the image step still processes it.
                                updates[products[item.KeyId].id!.Value] = item.KeyId;
                                // A product is re-sent only when updates are allowed and a default
                                // warehouse is set, the item has attributes, or its data differs
                                // from the shop copy. For example, with no warehouse and no
                                // attributes, an unchanged item is left out.
                                if (_settings!.CanUpdate &&
                                    (settings.DefaultWarehouse > 0 || item.AttributeInfo.HasAttributes ||
                                    !item.IsEqualTo(products[item.KeyId], _settings, category_dic, settings.PriceLine, settings.DefaultWarehouse)))
                                {
                                    update.Add(item.ToProduct(products[item.KeyId], _settings, languageIds, category_dic, settings.PriceLine, settings.DefaultWarehouse));
                                }
                            }
                        }
                        else
                        {
                            insert.Add(item);
                        }
                    }
                }
                catch
                {
                    // Any exception while sorting fails this step and stops the rest of the sync.
                    result = false;
                }

                if (result)
                {
                    if (removals.Count > 0)
                    {
                        bp.AddLog(Language.Translate(43417)); //"Prestashop client can't sync these itens..."
                        // Lists each skipped key on its own line, prefixed by a dash.
                        bp.AddLog("- " + string.Join("\n- ", removals.ToArray()) + "\n");
                    }

                    bp.AddLog(Language.Translate(43381));
                }
                else
                {
                    bp.AddLog(Language.Translate(43382));
                }
            }

            var inserts = new List<Bukimedia.PrestaSharp.Entities.product>();
            if (result)
            {
                if (e.CancellationPending)
                {
                    bp.AddLog(Language.Translate(43376));
                    return;
                }

                // Progress advances even when nothing is inserted, which keeps the step count in
                // line with MaxProgress.
                bp.UpdateCurrentProcessValue(progress++);

                if (insert.Count > 0)
                {
                    bp.ProgressDescription = progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43418);//"Insert new products into Prestashop";
                    bp.AddLog(bp.ProgressDescription);
                    // New items are converted and posted, and inserts receives the products the
                    // shop returned.
                    result = _manager.InsertProducts(insert.ToProducts(languageIds, category_dic, _settings.UseObsAsDescription, settings.PriceLine, settings.DefaultWarehouse),
                        out inserts);

                    if (result)
                    {
                        // The returned products go through a second conversion together with the
                        // source items and settings, and that result replaces inserts.
                        inserts = insert.ToProducts(inserts, _settings, languageIds, category_dic, settings.PriceLine, settings.DefaultWarehouse);
                        bp.AddLog(Language.Translate(43381));
                    }
                    else
                    {
                        bp.AddLog(Language.Translate(43382));
                    }
                }
                else
                {
                    bp.AddLog(progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43419));
                }
            }

            if (result)
            {
                if (e.CancellationPending)
                {
                    bp.AddLog(Language.Translate(43376));
                    return;
                }
                // This step is counted in MaxProgress under the same condition, so progress
                // advances whether or not anything needs attributes.
                if (SolroMex.IsModuleActive((LicenseModules)72) && items.Exists(x => x.AttributeInfo.HasAttributes))
                {
                    bp.UpdateCurrentProcessValue(progress++);
                    // Runs only when at least one newly inserted product belongs to an item with
                    // attributes. The item is found by the product reference in the global item
                    // dictionary.
                    if (inserts.Count > 0 && inserts.Exists(x => GlobalVars.GlobalDictionaryItems[x.reference].AttributeInfo.HasAttributes))
                    {
                        bp.ProgressDescription = progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43420);//"Insert products attributes";
                        bp.AddLog(bp.ProgressDescription);
                        try
                        {
                            result = _manager.InsertItemsAttributes(inserts, attributes_dic!.Item2);
                        }
                        catch
                        {
                            result = false;
                        }
                        bp.AddLog(result ? Language.Translate(43381) : Language.Translate(43382));
                    }
                    else
                    {
                        bp.AddLog(progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43422));
                    }
                }
            }

            if (result)
            {
                if (e.CancellationPending)
                {
                    bp.AddLog(Language.Translate(43376));
                    return;
                }

                // Inserted products that have an id join the update list and both lookup maps, so
                // the stock, image and product update steps treat them like existing ones.
                foreach (var i in inserts)
                {
                    if (i.id.HasValue)
                    {
                        update.Add(i);
                        products[i.reference] = i;
                        updates[i.id.Value] = i.reference;
                    }
                }
            }

            if (result)
            {
                if (e.CancellationPending)
                {
                    bp.AddLog(Language.Translate(43376));
                    return;
                }

                bp.UpdateCurrentProcessValue(progress++);
                if (update.Count > 0)
                {
                    bp.ProgressDescription = progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43423);//"Update products stocks";
                    bp.AddLog(bp.ProgressDescription);
                    try
                    {
                        // When price updates are off, -1 is passed in place of the price line.
                        result = _manager.UpdateStock(update, settings.DefaultWarehouse, _settings.UpdatePrice ? settings.PriceLine : -1, attributes_dic);
                    }
                    catch
                    {
                        result = false;
                    }
                    bp.AddLog(result ? Language.Translate(43381) : Language.Translate(43382));
                }
                else
                {
                    bp.AddLog(progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43425));
                }
            }

            // The image step runs, and is counted in MaxProgress, only when SendImages is on.
            if (result && _settings.SendImages)
            {
                if (e.CancellationPending)
                {
                    bp.AddLog(Language.Translate(43376));
                    return;
                }

                bp.UpdateCurrentProcessValue(progress++);
                // Processes each shop product id in updates, first the item's main picture and
                // then its archived files. It keeps the first usable image id as the candidate
                // default image.
                if (updates.Count > 0)
                {
                    var progressDescription = progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43426);//"Update products images";
                    bp.ProgressDescription = progressDescription;
                    bp.AddLog(bp.ProgressDescription);

                    try
                    {
                        int count = 0;
                        var ext = new ItemsExtraFieldsProvider();
                        var manager = new DatabaseResourceManager();
                        var archive = new DigitalArchiveProvider();
                        foreach (var u in updates)
                        {
                            bp.ProgressDescription = progressDescription +
                                Language.Translate(43428, new string[] { u.Value, (++count).ToString(), updates.Count.ToString() });//"Item {0} ( {1}/{2} )..." 
                            if (e.CancellationPending)
                            {
                                bp.AddLog(Language.Translate(43376));
                                return;
                            }

                            // Id of the image to make the default; it stays 0 if nothing was
                            // uploaded or reused.
                            Int64 id = 0;
                            //default image
                            if (settings.SendItemMainImage && GlobalVars.GlobalDictionaryItems.ContainsKey(u.Value))
                            {
                                Guid check = Guid.Empty;
                                // Only items with a non-empty PictureId have a main picture to
                                // send.
                                if (!check.Equals(GlobalVars.GlobalDictionaryItems[u.Value].PictureId))
                                {
                                    var pi = new ItemsExtraFieldsBE() { ItemKeyId = u.Value };
                                    // Loads the item's external references, where the shop image
                                    // id from an earlier sync is kept under the "Prestashop" key.
                                    ext.GetItemExternalReferences(ref pi);
                                    var picture = manager.Get<byte[]>(GlobalVars.GlobalDictionaryItems[u.Value].PictureId);
                                    if (picture != null)
                                    {
                                        Int64 extId;
                                        // refByFat stays true only when a "Prestashop" reference
                                        // already existed. Otherwise an empty entry is added so a
                                        // new id can be written into it later.
                                        Boolean refByFat = true;

                                        if (pi.ExternalReferences == null)
                                        {
                                            refByFat = false;
                                            pi.ExternalReferences = new Dictionary<string, string>();
                                        }
                                        if (!pi.ExternalReferences.ContainsKey("Prestashop"))
                                        {
                                            refByFat = false;
                                            pi.ExternalReferences.Add("Prestashop", "");
                                        }

                                        Boolean imageResult = true;
                                        Int64 refId = -1;
                                        // Without a stored id that parses, -1 is used; no shop
                                        // image matches it, so an insert follows.
                                        if (!refByFat || !Int64.TryParse(pi.ExternalReferences["Prestashop"], out extId))
                                        {
                                            extId = -1;
                                        }
                                        // If the stored id is among the product's current shop
                                        // images, the image is replaced when UpdateImages is set
                                        // and reused otherwise; if not, a new image is uploaded.
                                        // For example, a stored 12 with images 10 and 12 and
                                        // UpdateImages off gives refId 12 without any upload.
                                        if (products[u.Value].associations.images.Exists(x => x.id == extId))
                                        {
                                            if (_settings.UpdateImages)
                                            {
                                                if (!_manager.UpdateImage(u.Key, extId, picture, out refId))
                                                {
                                                    imageResult = false;
                                                }
                                            }
                                            else
                                            {
                                                refId = extId;
                                            }
                                        }
                                        else
                                        {
                                            if (!_manager.InsertImage(u.Key, picture, out refId))
                                            {
                                                imageResult = false;
                                            }
                                        }

                                        bp.AddLog(imageResult ? Language.Translate(43381) : Language.Translate(43382));
                                        if (imageResult)
                                        {
                                            id = refId;
                                            // The reference is written back only when the shop id
                                            // changed, such as after an insert.
                                            if (extId != refId)
                                            {
                                                pi.ExternalReferences["Prestashop"] = refId.ToString();

                                                ext.UpdateItemExternalReferences(pi);
                                            }
                                        }
                                    }
                                }
                            }
                            
                            //attachements
                            var attachedFiles =
                                archive.GetAllFilesFromFolderAndSubfolders(typeof(ItemBE), SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId, u.Value, "prestashop");
                            // Files from the item's "prestashop" archive folder go through the
                            // same match-or-insert logic, and each shop id is stored on its
                            // archive entry.
                            if (attachedFiles != null)
                            {
                                foreach (var a in attachedFiles)
                                {
                                    Int64 extId;
                                    Boolean refByFat = true;

                                    if (a.ExternalReferences == null)
                                    {
                                        refByFat = false;
                                        a.ExternalReferences = new Dictionary<string, string>();
                                    }
                                    if (!a.ExternalReferences.ContainsKey("Prestashop"))
                                    {
                                        refByFat = false;
                                        a.ExternalReferences.Add("Prestashop", "");
                                    }

                                    Boolean imageResult = true;
                                    Int64 refId = -1;
                                    if (!refByFat || !Int64.TryParse(a.ExternalReferences["Prestashop"], out extId))
                                    {
                                        extId = -1;
                                    }
                                    if (products[u.Value].associations.images.Exists(x => x.id == extId))
                                    {
                                        if (_settings.UpdateImages)
                                        {
                                            if (!_manager.UpdateImage(u.Key, extId, a.Content, out refId))
                                            {
                                                imageResult = false;
                                            }
                                        }
                                        else
                                        {
                                            refId = extId;
                                        }
                                    }
                                    else
                                    {
                                        if (!_manager.InsertImage(u.Key, a.Content, out refId))
                                        {
                                            imageResult = false;
                                        }
                                    }

                                    bp.AddLog(imageResult ? Language.Translate(43381) : Language.Translate(43382));
                                    // A failed upload stops the remaining files of this item, but
                                    // later items are still processed.
                                    if (!imageResult)
                                        break;
                                    // A file becomes the default image only when the main picture
                                    // supplied none.
                                    if (id == 0)
                                    {
                                        id = refId;
                                    }
                                    if (extId != refId)
                                    {
                                        a.ExternalReferences["Prestashop"] = refId.ToString();

                                        archive.UpdateDigitalArchiveExternalReferences(a);
                                    }
                                }
                            }
                            
                            // The default image is changed only for a positive id that differs
                            // from the current one. The product is added to update at most once,
                            // so the final step sends it.
                            var pro = products[u.Value];
                            if (id > 0)
                            {
                                if (id != (pro.id_default_image ?? 0))
                                {
                                    pro.id_default_image = id;

                                    if (!update.Contains(pro))
                                    {
                                        update.Add(pro);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // An exception ends the whole image loop and is logged, but result stays
                        // true, so the final product update still runs.
                        bp.AddLog(Language.Translate(43382));
                    }
                }
                else
                {
                    bp.AddLog(progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43437));
                }
            }

            if (result)
            {
                if (e.CancellationPending)
                {
                    bp.AddLog(Language.Translate(43376));
                    return;
                }

                // The final step sends the collected products, including those whose default image
                // changed above; both branches return.
                bp.UpdateCurrentProcessValue(progress++);
                if (update.Count > 0)
                {
                    bp.ProgressDescription = progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43438);//"Update products";
                    bp.AddLog(bp.ProgressDescription);
                    try
                    {
                        result = _manager.UpdateProducts(update);
                    }
                    catch
                    {
                        result = false;
                    }
                    bp.AddLog(result ? Language.Translate(43381) : Language.Translate(43382));
                    return;
                }
                else
                {
                    bp.AddLog(progress.ToString() + "/" + bp.MaxProgress.ToString() + Language.Translate(43439));
                    return;
                }
            }

        }

        /// <summary>
        /// Does not inspect the outcome: the saved integration settings are reloaded, SyncStamp is
        /// set to the local current time, and the settings are saved again.
        /// </summary>
        private void SyncItemsCompleted(Object sender, ProcessCompletedEventArgs e)
        {
            var settings = new OnlineShopIntegrationSettings();
            var data = new ConfigProvider();
            // Settings are read back from storage, not taken from the sync arguments, so the saved
            // values stay as stored and only the stamp changes.
            data.Get(settings);
            settings.SyncStamp = DateTime.Now;
            data.Save(settings);
        }
    }
}
