/*
 * Keeps the list of configured generic scales, finds each scale's driver, and offers dialogs to
 * add, edit, run functions on and reset scales. It also handles barcode lookup, weight reading and
 * the local store of scale tickets. Scale configurations come from the config store through the
 * lazily filled static Scales list. Every operation walks that list in its stored order, and the
 * dialogs and DeleteScale update it after each save or delete. Drivers are found by their
 * "DriverId" metadata in AvailableDrivers and created once per type through GetDriver, so all
 * manager instances share the same driver objects. A driver flagged UseExternalExecution is not
 * called in process: ExecuteExternaly starts a helper executable when needed and sends the request
 * over a pipe as Base64 JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
    /// <summary>
    /// Instance state is only the database and its config provider; the scale list and the driver
    /// caches are static and shared by every instance, so a change made through one instance is
    /// seen by all others.
    /// </summary>
    public class GenericScaleManager
    {
        /// <summary>
        /// Database used for config saves and deletes; ticket work mostly goes through a Clone of
        /// it rather than this object directly.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// Built on _currentDb in the constructor; ScaleDriverConfig and GenericScaleSettings
        /// records are saved and deleted through it.
        /// </summary>
        private readonly ConfigProvider _configProvider;

        /// <summary>
        /// Lazy driver exports with metadata: GetDriverForId matches on the "DriverId" key, and
        /// ShowNewConfiguration also reads "DriverName". This class never assigns the field, and
        /// while it is null GetDriverForId returns null, so every operation skips its driver.
        /// </summary>
        public static IEnumerable<Lazy<IScaleDriver, Dictionary<string, object>>> AvailableDrivers;
        /// <summary>
        /// One initialised driver per concrete type, created on the first GetDriver call and then
        /// reused by every scale that uses that driver.
        /// </summary>
        public static Dictionary<Type, IScaleDriver> LoadedDrivers;

        /// <summary>
        /// Null means "not loaded": the next read of Scales fills it from the config store, which
        /// is also how SetScales(null) forces a reload.
        /// </summary>
        private static List<ScaleDriverConfig> _scales;
        public static List<ScaleDriverConfig> Scales
        {
            // The getter loads once and then returns the same list object, so callers that add to
            // or remove from it change the shared cache directly.
            get
            {
                if (_scales == null)
                {
                    _scales = new List<ScaleDriverConfig>();

                    // The property is static and has no instance provider, so it reads through its
                    // own ConfigProvider on a clone of the current database.
                    ConfigProvider configProvider = new ConfigProvider(Data.Db.CurrentDatabase.Clone());
                    List<ScaleDriverConfig> driversOnDB = configProvider.GetAll<ScaleDriverConfig>("GenericScale");
                    
                    GenericScalesOrderConfig orderConfig = new GenericScalesOrderConfig();
                    // Get fills orderConfig in place; when no order is stored its Scales list
                    // stays null or empty and the else branch below is used.
                    configProvider.Get(orderConfig);
                    // Example: the store holds A, B, C and the order lists C, X, A; the first loop
                    // adds C and A, skipping X because it is not stored, and the second loop
                    // appends B, giving C, A, B.
                    if (orderConfig.Scales != null && orderConfig.Scales.Count > 0)
                    {
                        foreach (var sdcOrder in orderConfig.Scales)
                        {
                            var drv = driversOnDB.FirstOrDefault(x => x.ScaleGuid == sdcOrder.ScaleGuid);
                            if (drv != null)
                            {
                                _scales.Add(drv);
                            }
                        }
                        // Stored scales that the order does not name are appended after the
                        // ordered ones, in store order, so no stored scale is dropped from the
                        // list.
                        foreach(var sdc in driversOnDB)
                        {
                            if(_scales.FirstOrDefault(x => x.ScaleGuid == sdc.ScaleGuid) == null)
                            {
                                _scales.Add(sdc);
                            }
                        }
                    }
                    else
                    {
                        // Without a stored order the list simply follows the order returned by
                        // GetAll.
                        foreach(var sdc in driversOnDB)
                        {
                            _scales.Add(sdc);
                        }
                    }

                }

                return _scales;
            }
        }

        /// <summary>
        /// Uses Db.CurrentDatabase as the database for config and ticket access.
        /// </summary>
        public GenericScaleManager() : this(Db.CurrentDatabase)
        {
        }

        public GenericScaleManager(DbUniversal dbContext)
        {
            _currentDb = dbContext;
            _configProvider = new ConfigProvider(_currentDb);
        }

        /// <summary>
        /// Returns the cached driver of type T, creating it on first use. The instance is keyed by
        /// its exact type, so two driver ids backed by the same class share one object.
        /// </summary>
        public static T GetDriver<T>() where T : IScaleDriver
        {
            if (LoadedDrivers == null)
            {
                LoadedDrivers = new Dictionary<Type, IScaleDriver>();
            }
            T driver = default(T);
            if (LoadedDrivers.ContainsKey(typeof(T)))
            {
                driver = (T)LoadedDrivers[typeof(T)];
            }
            else
            {
                // Activator needs a public parameterless constructor on T. InitDriver runs before
                // the instance is cached, so if it throws, nothing is stored and the next call
                // tries again.
                driver = (T)Activator.CreateInstance(typeof(T));
                driver.InitDriver();
                LoadedDrivers[typeof(T)] = driver;
            }
            return driver;
        }

        /// <summary>
        /// Holds the closed GetDriver&lt;T&gt; MethodInfo for each driver type, so
        /// MakeGenericMethod runs only once per type.
        /// </summary>
        static Dictionary<Type, MethodInfo> GenericGetDriverCache = new Dictionary<Type, MethodInfo>();
        /// <summary>
        /// Maps a stored driver id to a ready driver, or returns null when no exports are set or no
        /// export has that id.
        /// </summary>
        public static IScaleDriver GetDriverForId(string driverId)
        {
            if (AvailableDrivers == null)
            {
                return null;
            }
            IScaleDriver sd = null;
            // The first export whose "DriverId" metadata equals driverId exactly (ordinal,
            // case-sensitive) wins; an export without that key makes the Dictionary indexer throw.
            Lazy<IScaleDriver> driver = AvailableDrivers.FirstOrDefault(drv => drv.Metadata["DriverId"].ToString() == driverId);
            if (driver != null)
            {
                // driver.Value creates the export's instance only to learn its concrete type; the
                // driver returned comes from GetDriver, a separate instance made by Activator and
                // cached in LoadedDrivers.
                if (GenericGetDriverCache.ContainsKey(driver.Value.GetType()))
                {
                    sd = (IScaleDriver)GenericGetDriverCache[driver.Value.GetType()].Invoke(null, null);
                }
                else
                {
                    // The type is known only at run time, so GetDriver<T> is closed by reflection;
                    // Invoke gets null target and arguments because the method is static and takes
                    // no parameters.
                    MethodInfo method = typeof(GenericScaleManager).GetMethod(nameof(GenericScaleManager.GetDriver)).MakeGenericMethod(new Type[] { driver.Value.GetType() });
                    sd = (IScaleDriver)method.Invoke(null, null);
                    GenericGetDriverCache[driver.Value.GetType()] = method;
                }
            }
            return sd;
        }


        /// <summary>
        /// Asks for a new scale's name, shop and reset flag, stores it, then opens the driver's own
        /// configuration. If the driver configuration fails, the stored scale is removed again.
        /// </summary>
        public FunctionResponse ShowNewConfiguration(Lazy<IScaleDriver, Dictionary<string, object>> lazyDriver)
        {
            FunctionResponse response = new FunctionResponse();
            var driver = lazyDriver.Value;
            Dictionary<string, DataRequestItem> items = new Dictionary<string, DataRequestItem>();
            // The name defaults to the driver's display name. Shop 0 is the default, and elsewhere
            // 0 means the scale is used from every shop.
            items.Add("GenericScaleName", new RequestItem<string>(Language.Translate(45644) + ": ", lazyDriver.Metadata["DriverName"].ToString()) { CaptionPosition = LabelPosition.Left, IsRequired = true });
            items.Add("IdShop", new RequestItem<int>(Language.Translate(30895), 0) { CaptionPosition = LabelPosition.Left, IsRequired = true });
            items.Add("GenericScaleResetOnClose", new RequestItem<bool>(Language.Translate(41216), false) { CaptionPosition = LabelPosition.Left, IsRequired = true });
            // Runs as part of the dialog and returning false keeps the dialog from accepting; each
            // rejection also shows its own message.
            RequestItemValidator ri = new RequestItemValidator( (a) =>
            {
                string idScale = items["GenericScaleName"].Value.ToString();
                // Names longer than 50 characters are refused.
                if(!string.IsNullOrEmpty(idScale) && idScale.Length > 50)
                {
                    MessageDispatcher.Show(Language.Translate(45645), Language.Translate(32290));
                    return false;
                }
                // Names are compared exactly against every configured scale, including those of
                // other shops, so two scales can differ only by case.
                if (Scales.FirstOrDefault(x => x.ScaleName == idScale) != null)
                {
                    MessageDispatcher.Show(Language.Translate(45646), Language.Translate(32290));
                    return false;
                }
                return true;
            });
            RequestItemGroup[] items2 = new RequestItemGroup[]
            {
                new RequestItemGroup(Language.Translate(45647)) { Orientation = ItemGroupOrientation.Vertical, AllowGroupActivation = false,
                    Content = new List<BaseRequestItem>(){ items["GenericScaleName"], items["IdShop"], items["GenericScaleResetOnClose"], ri } }
            };

            // Success here reflects only that the dialog was confirmed; a failed save or driver
            // configuration does not change it.
            response.Success = MessageDispatcher.RequestData(Language.Translate(45648) + " - " + lazyDriver.Metadata["DriverName"].ToString(), 450, 0, items2);
            if (response.Success)
            {
                ScaleDriverConfig sdc = new ScaleDriverConfig();
                sdc.IdDriver = lazyDriver.Metadata["DriverId"].ToString();
                // The new Guid is the scale's identity in the config store, in the order config,
                // in stored tickets and in helper requests.
                sdc.ScaleGuid = Guid.NewGuid();
                sdc.ScaleName = items["GenericScaleName"].Value.ToString();
                sdc.ResetOnClose = (bool)items["GenericScaleResetOnClose"].Value;
                sdc.IdShop = Convert.ToInt32(items["IdShop"].Value);
                if (_configProvider.Save(sdc))
                {
                    // Reading Scales here loads the list from the store if it was not loaded yet,
                    // so the new scale is added to the full list rather than to an empty one.
                    if (Scales == null)
                    {
                        _scales = new List<ScaleDriverConfig>();
                    }
                    _scales.Add(sdc);

                    // The helper's pipe server is turned off after each saved change;
                    // ExecuteExternaly starts the helper again when no process of that name is
                    // running.
                    TurnOffPipeServer();

                    // Config is called on the export's own instance from lazyDriver.Value, not on
                    // the cached instance that GetDriverForId returns.
                    FunctionResponse innerResponse = driver.Config(sdc.ScaleGuid);
                    if (!innerResponse.Success)
                    {
                        // Rollback: the config record and the cached entry are removed, so a scale
                        // whose driver configuration failed does not stay listed.
                        _configProvider.Delete(sdc);
                        _scales.Remove(sdc);
                        List<string> errorList = innerResponse.ErrorList;
                        // The driver's error dialog appears only when the driver reported at least
                        // one message; otherwise the rollback happens silently.
                        if (errorList != null && errorList.Count > 0)
                        {
                            innerResponse.ShowErrorMessage();
                        }
                    }
                }
                else
                {
                    MessageDispatcher.Show(Language.Translate(45649), Language.Translate(32290));
                }
            }
            return response;
        }

        /// <summary>
        /// Edits name, shop and reset flag of an existing scale. The dialog also has a button that
        /// opens the driver's own configuration, and a second group with one button per listable
        /// driver function plus a reset button.
        /// </summary>
        public FunctionResponse ShowScaleDriver(ScaleDriverConfig scaleConfig)
        {
            FunctionResponse response = new FunctionResponse();
            // May be null when the driver id is unknown; the config button then does nothing and
            // the function group shows only the placeholder label.
            IScaleDriver driver = GetDriverForId(scaleConfig.IdDriver);

            Dictionary<string, DataRequestItem> items = new Dictionary<string, DataRequestItem>();
            items.Add("GenericScaleName", new RequestItem<string>(Language.Translate(45644) + ": ", scaleConfig.ScaleName) { CaptionPosition = LabelPosition.Left, IsRequired = true });
            items.Add("IdShop", new RequestItem<int>(Language.Translate(30895), scaleConfig.IdShop) { CaptionPosition = LabelPosition.Left, IsRequired = true });
            items.Add("GenericScaleResetOnClose", new RequestItem<bool>(Language.Translate(41216), scaleConfig.ResetOnClose) { CaptionPosition = LabelPosition.Left, IsRequired = true });
            // Runs the driver's configuration for this scale's Guid when the button is pressed,
            // independently of whether the dialog is later confirmed.
            Action act = () =>
            {
                driver?.Config(scaleConfig.ScaleGuid);
            };
            items.Add("ShowConfig", new RequestItem<Action>(Language.Translate(44012), act) { Caption = Language.Translate(44012), ItemSize = DataRequestItemHeight.Dynamic, Template = ItemTemplate.Button });
            // Index 0 holds the settings and the config button; index 1 is filled below with
            // function buttons and is addressed as items2[1].
            RequestItemGroup[] items2 = new RequestItemGroup[]
            {
                new RequestItemGroup(Language.Translate(44012)) { Orientation = ItemGroupOrientation.Vertical, AllowGroupActivation = false,
                Content = new List<BaseRequestItem>(){ items["GenericScaleName"], items["IdShop"], items["GenericScaleResetOnClose"], items["ShowConfig"] }},

                new RequestItemGroup(Language.Translate(45650)) { Orientation = ItemGroupOrientation.Vertical, AllowGroupActivation = false,
                Content = new List<BaseRequestItem>() }
            };

            // The reset button is added whenever the driver has any ScaleFunctions at all, even if
            // none of them are listable.
            if (driver != null && driver.ScaleFunctions != null && driver.ScaleFunctions.Count > 0)
            {
                // Only functions that implement IListableScaleFunction get buttons; the Where
                // filter also makes the cast in the foreach succeed.
                foreach (IListableScaleFunction function in driver.ScaleFunctions.Where(func => func is IListableScaleFunction).ToList())
                {
                    // Runs the function off the UI thread with a waiting dialog shown meanwhile,
                    // then reports the result once the worker ends.
                    Action action2 = () =>
                    {
                        FunctionResponse<ScaleResponse> fResponse = new FunctionResponse<ScaleResponse>();
                        System.Threading.CancellationTokenSource token = MessageDispatcher.ShowWaitingDialog(Language.Translate(45651, function.Name), true);
                        System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                        // DoWork runs on a worker thread and writes fResponse; RunWorkerCompleted
                        // reads it, and BackgroundWorker raises that only after DoWork has ended.
                        bw.DoWork += (a, b) =>
                        {
                            if (driver.UseExternalExecution)
                            {
                                // External drivers get the function's Id and ExtraData through the
                                // helper instead of a direct Execute call.
                                fResponse = ExecuteExternaly(scaleConfig.IdDriver, scaleConfig.ScaleGuid, function.Id, function.ExtraData, ExecutionType.Function);
                            }
                            else
                            {
                                fResponse = function.Execute(scaleConfig.ScaleGuid);
                            }
                        };
                        bw.RunWorkerCompleted += (a, b) =>
                        {
                            // ShowWaitingDialog may return null, so the token is only cancelled
                            // and disposed when present.
                            if (token != null)
                            {
                                token.Cancel();
                                token.Dispose();
                            }
                            // A string payload from the function is shown as its own message
                            // before the general success or error message.
                            if (fResponse.ResponseData != null && fResponse.ResponseData.DataType == typeof(string))
                            {
                                MessageDispatcher.Show(fResponse.ResponseData.Data, Language.Translate(43609), MessageButton.OK, MessageImage.Information);
                            }

                            if (fResponse.Success)
                            {
                                MessageDispatcher.ViewMessage(Language.Translate(43609), Language.Translate(45652));
                            }
                            else
                            {
                                fResponse.ShowErrorMessage();
                            }
                            bw.Dispose();
                        };
                        bw.RunWorkerAsync();
                    };
                    var action = new RequestItem<Action>(function.Name, action2) { Caption = function.Name, ItemSize = DataRequestItemHeight.Dynamic, Template = ItemTemplate.Button };
                    items2[1].Content.Add(action);
                }
                // Delegates to ResetScale, which asks for confirmation; a refused confirmation
                // comes back as a failure and its error is shown here.
                Action resetAction = () =>
                {
                    FunctionResponse<List<ScaleTicket>> output = new FunctionResponse<List<ScaleTicket>>();
                    output = ResetScale(scaleConfig);
                    if (output.Success)
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(43609), Language.Translate(45653));
                    }
                    else
                    {
                        output.ShowErrorMessage();
                    }
                };
                var resetItem = new RequestItem<Action>(Language.Translate(45654), resetAction) { Caption = Language.Translate(45654), ItemSize = DataRequestItemHeight.Dynamic, Template = ItemTemplate.Button };
                items2[1].Content.Add(resetItem);
            }
            // When the driver is missing or has no functions, a label is shown so the group is not
            // empty.
            if (items2[1].Content.Count == 0)
            {
                items2[1].Content.Add(new RequestItem<string> { Caption = Language.Translate(45655), CaptionPosition = LabelPosition.Left, Template = ItemTemplate.Label });
            }
            //Lista de funções disponíveis para executar

            response.Success = MessageDispatcher.RequestData(Language.Translate(45631) + " - " + scaleConfig.ScaleName, 450, 0, items2);
            // The saved record keeps the driver id and Guid and takes the edited fields; the
            // cached entry with the same Guid is then replaced in place, so list order is kept.
            if (response.Success)
            {
                ScaleDriverConfig sdc = new ScaleDriverConfig();
                sdc.IdDriver = scaleConfig.IdDriver;
                sdc.ScaleGuid = scaleConfig.ScaleGuid;
                sdc.ScaleName = items["GenericScaleName"].Value.ToString();
                sdc.ResetOnClose = (bool)items["GenericScaleResetOnClose"].Value;
                sdc.IdShop = Convert.ToInt32(items["IdShop"].Value);
                if (_configProvider.Save(sdc))
                {
                    // Looks the scale up in _scales, the field behind Scales; when no entry has
                    // this Guid the store is still updated but the cached list is not.
                    int idx = _scales.FindIndex(x => x.ScaleGuid == sdc.ScaleGuid);
                    if (idx >= 0)
                    {
                        _scales[idx] = sdc;
                    }

                    TurnOffPipeServer();
                }
                else
                {
                    MessageDispatcher.Show(Language.Translate(45649), Language.Translate(32290));
                }
            }

            return response;
        }

        /// <summary>
        /// Shows only the function group of ShowScaleDriver, with the same buttons and reset
        /// action, in its own dialog; the dialog result is not used.
        /// </summary>
        public void ShowScaleFunctions(ScaleDriverConfig scaleConfig)
        {
            IScaleDriver driver = GetDriverForId(scaleConfig.IdDriver);

            RequestItemGroup items2 = new RequestItemGroup(Language.Translate(45650)) { Orientation = ItemGroupOrientation.Vertical, AllowGroupActivation = false,
                Content = new List<BaseRequestItem>() };


            // Same rule as in ShowScaleDriver: reset is offered only when the driver lists at
            // least one function.
            if (driver != null && driver.ScaleFunctions != null && driver.ScaleFunctions.Count > 0)
            {
                foreach (IListableScaleFunction function in driver.ScaleFunctions.Where(func => func is IListableScaleFunction).ToList())
                {
                    Action action2 = () =>
                    {
                        FunctionResponse<ScaleResponse> fResponse = new FunctionResponse<ScaleResponse>();
                        System.Threading.CancellationTokenSource token = MessageDispatcher.ShowWaitingDialog(Language.Translate(45651, function.Name), true);
                        System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                        bw.DoWork += (a, b) =>
                        {
                            if (driver.UseExternalExecution)
                            {
                                fResponse = ExecuteExternaly(scaleConfig.IdDriver, scaleConfig.ScaleGuid, function.Id, function.ExtraData, ExecutionType.Function);
                            }
                            else
                            {
                                fResponse = function.Execute(scaleConfig.ScaleGuid);
                            }
                        };
                        bw.RunWorkerCompleted += (a, b) =>
                        {
                            if (token != null)
                            {
                                token.Cancel();
                                token.Dispose();
                            }
                            if (fResponse.ResponseData != null && fResponse.ResponseData.DataType == typeof(string))
                            {
                                MessageDispatcher.Show(fResponse.ResponseData.Data, Language.Translate(43609), MessageButton.OK, MessageImage.Information);
                            }

                            if (fResponse.Success)
                            {
                                MessageDispatcher.ViewMessage(Language.Translate(43609), Language.Translate(45652));
                            }
                            else
                            {
                                fResponse.ShowErrorMessage();
                            }
                            bw.Dispose();
                        };
                        bw.RunWorkerAsync();
                    };
                    var action = new RequestItem<Action>(function.Name, action2) { Caption = function.Name, ItemSize = DataRequestItemHeight.Dynamic, Template = ItemTemplate.Button };
                    items2.Content.Add(action);
                }
                Action resetAction = () =>
                {
                    FunctionResponse<List<ScaleTicket>> output = new FunctionResponse<List<ScaleTicket>>();
                    output = ResetScale(scaleConfig);
                    if (output.Success)
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(43609), Language.Translate(45653));
                    }
                    else
                    {
                        output.ShowErrorMessage();
                    }
                };
                var resetItem = new RequestItem<Action>(Language.Translate(45654), resetAction) { Caption = Language.Translate(45654), ItemSize = DataRequestItemHeight.Dynamic, Template = ItemTemplate.Button };
                items2.Content.Add(resetItem);
            }
            if (items2.Content.Count == 0)
            {
                items2.Content.Add(new RequestItem<string> { Caption = Language.Translate(45655), CaptionPosition = LabelPosition.Left, Template = ItemTemplate.Label });
            }
            //Lista de funções disponíveis para executar

            MessageDispatcher.RequestData(Language.Translate(45631) + " - " + scaleConfig.ScaleName, 450, 0, items2);
        }

        /// <summary>
        /// Builds one dialog with a group for every configured scale, across all shops, each with
        /// that scale's function buttons and a reset button.
        /// </summary>
        public void ShowScaleFunctions()
        {
            List<BaseRequestItem> items2 = new List<BaseRequestItem>();
            foreach(ScaleDriverConfig scaleConfig in Scales)
            {
                // Every scale's driver is looked up here. A scale whose driver is missing gets no
                // group.
                IScaleDriver driver = GetDriverForId(scaleConfig.IdDriver);
                // A scale whose driver exists but has no functions also gets no group, so it
                // cannot be reset from this dialog.
                if (driver != null && driver.ScaleFunctions != null && driver.ScaleFunctions.Count > 0)
                {
                    RequestItemGroup itemGroup = new RequestItemGroup(scaleConfig.ScaleName)
                    {
                        Orientation = ItemGroupOrientation.Vertical,
                        AllowGroupActivation = false,
                        Content = new List<BaseRequestItem>()
                    };
                    
                    foreach (IListableScaleFunction function in driver.ScaleFunctions.Where(func => func is IListableScaleFunction).ToList())
                    {
                        Action action2 = () =>
                        {
                            FunctionResponse<ScaleResponse> fResponse = new FunctionResponse<ScaleResponse>();
                            // The closure captures this scale's config, driver and function, so
                            // each button acts on its own scale.
                            System.Threading.CancellationTokenSource token = MessageDispatcher.ShowWaitingDialog(Language.Translate(45651, function.Name), true);
                            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                            bw.DoWork += (a, b) =>
                            {
                                if (driver.UseExternalExecution)
                                {
                                    fResponse = ExecuteExternaly(scaleConfig.IdDriver, scaleConfig.ScaleGuid, function.Id, function.ExtraData, ExecutionType.Function);
                                }
                                else
                                {
                                    fResponse = function.Execute(scaleConfig.ScaleGuid);
                                }
                            };
                            bw.RunWorkerCompleted += (a, b) =>
                            {
                                if (token != null)
                                {
                                    token.Cancel();
                                    token.Dispose();
                                }
                                if (fResponse.ResponseData != null && fResponse.ResponseData.DataType == typeof(string))
                                {
                                    MessageDispatcher.Show(fResponse.ResponseData.Data, Language.Translate(43609), MessageButton.OK, MessageImage.Information);
                                }

                                if (fResponse.Success)
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate(43609), Language.Translate(45652));
                                }
                                else
                                {
                                    fResponse.ShowErrorMessage();
                                }
                                bw.Dispose();
                            };
                            bw.RunWorkerAsync();
                        };
                        var action = new RequestItem<Action>(function.Name, action2) { Caption = function.Name, ItemSize = DataRequestItemHeight.Dynamic, Template = ItemTemplate.Button };
                        itemGroup.Content.Add(action);
                    }
                    Action resetAction = () =>
                    {
                        FunctionResponse<List<ScaleTicket>> output = new FunctionResponse<List<ScaleTicket>>();
                        output = ResetScale(scaleConfig);
                        if (output.Success)
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(43609), Language.Translate(45653));
                        }
                        else
                        {
                            output.ShowErrorMessage();
                        }
                    };
                    var resetItem = new RequestItem<Action>(Language.Translate(45654), resetAction) { Caption = Language.Translate(45654), ItemSize = DataRequestItemHeight.Dynamic, Template = ItemTemplate.Button };
                    itemGroup.Content.Add(resetItem);
                    // Groups are added in Scales order, so the dialog follows the stored scale
                    // order.
                    items2.Add(itemGroup);
                }
            }
            //Lista de funções disponíveis para executar

            MessageDispatcher.RequestData(Language.Translate(45731), 450, 0, items2.ToArray());
        }

        /// <summary>
        /// Finds the stored ticket a scale barcode refers to. Scales are tried in Scales order and
        /// only those of this terminal's shop or shop 0 are used; the first ticket found is
        /// returned, else Success stays false.
        /// </summary>
        public FunctionResponse<ScaleTicket> ParseBarcode(string barcode)
        {
            FunctionResponse<ScaleTicket> response = new FunctionResponse<ScaleTicket>();
            response.Success = false;
            FunctionResponse<ScaleTicketId> response2 = new FunctionResponse<ScaleTicketId>();
            // One provider on a cloned database serves the lookups and is passed to
            // ReadAllTickets, so tickets saved there are visible to the retry below.
            ScaleTicketProvider ticketProvider = new ScaleTicketProvider(_currentDb.Clone());
            foreach (ScaleDriverConfig scaleConfig in Scales)
            {
                if (scaleConfig.IdShop == 0 || scaleConfig.IdShop == IniFile.TerminalConfiguration.IdShop)
                {
                    IScaleDriver driver = GetDriverForId(scaleConfig.IdDriver);
                    if (driver != null)
                    {
                        // The driver decodes the barcode into the scale, section, ticket number
                        // and shop identity of a ticket; a failed parse moves on to the next
                        // scale.
                        response2 = driver.ParseBarcode(scaleConfig.ScaleGuid, barcode);
                        if (response2.Success)
                        {
                            ScaleTicketId ticket = response2.ResponseData;
                            ScaleTicket t = ticketProvider.GetTicket(ticket.ScaleGuid, ticket.Section, ticket.TicketNumber, ticket.IdShop);
                            if (t != null)
                            {
                                response.Success = true;
                                response.ResponseData = t;
                                return response;
                            }
                            // On a store miss, all tickets are pulled from the scale into the
                            // store and the lookup is retried once; if it still misses, the loop
                            // goes on to later scales.
                            if (ReadAllTickets(scaleConfig.ScaleGuid, ticketProvider).Success)
                            {
                                t = ticketProvider.GetTicket(ticket.ScaleGuid, ticket.Section, ticket.TicketNumber, ticket.IdShop);
                                if (t != null)
                                {
                                    response.Success = true;
                                    response.ResponseData = t;
                                    return response;
                                }
                            }
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Copies the scale's tickets into the local store. Success is true only when the driver
        /// returned at least one ticket, even if all of them already existed; an unknown Guid, a
        /// missing driver or an empty or null list give false.
        /// </summary>
        private FunctionResponse ReadAllTickets(Guid scaleGuid, ScaleTicketProvider stProvider = null)
            {
            FunctionResponse<ScaleResponse> response = new FunctionResponse<ScaleResponse>();
            response.Success = false;
            List<ScaleTicket> tickets = new List<ScaleTicket>();

            // Uses the cached list, so a scale that exists only in the store and not in Scales is
            // not found.
            ScaleDriverConfig scaleConfig = Scales.Find(x => x.ScaleGuid == scaleGuid);
            if (scaleConfig != null)
            {
                IScaleDriver driver = GetDriverForId(scaleConfig.IdDriver);
                if (driver != null)
                {
                    if (driver.UseExternalExecution)
                    {
                        FunctionResponse<ScaleResponse> externResponse = ExecuteExternaly(scaleConfig.IdDriver, scaleConfig.ScaleGuid, ExecutionType.ReadTickets);
                        if (externResponse.Success)
                        {
                            // The helper returns the ticket list as JSON in ResponseData.Data; a
                            // failed helper call leaves tickets empty, so Success stays false.
                            tickets = JsonConvert.DeserializeObject<List<ScaleTicket>>(externResponse.ResponseData.Data);
                        }
                    }
                    else
                    {
                        tickets = driver.ReadAllTickets(scaleConfig.ScaleGuid);
                    }

                    if (tickets != null && tickets.Count > 0)
                    {
                        if (stProvider == null)
                        {
                            // Callers that do not pass a provider get one on a fresh clone of the
                            // database.
                            stProvider = new ScaleTicketProvider(_currentDb.Clone());
                        }
                        foreach (ScaleTicket t in tickets)
                        {
                            // Exist check keeps tickets already stored from being saved twice.
                            if (!stProvider.Exist(t))
                            {
                                stProvider.Save(t);
                            }
                        }
                        response.Success = true;
                    }
                    return response;
                }
            }
            return response;
        }

        /// <summary>
        /// Returns the first positive weight read from a scale of this shop or shop 0 whose driver
        /// implements IScaleReadWeightDriver, trying scales in Scales order; with none, Success is
        /// false.
        /// </summary>
        public FunctionResponse<string> ReadWeight()
        {
            FunctionResponse<string> response = new FunctionResponse<string>();
            response.Success = false;
            foreach (ScaleDriverConfig scaleConfig in Scales)
            {
                if (scaleConfig.IdShop == 0 || scaleConfig.IdShop == IniFile.TerminalConfiguration.IdShop)
                {
                    IScaleDriver driver = GetDriverForId(scaleConfig.IdDriver);
                    if (driver != null && driver is IScaleReadWeightDriver)
                    {
                        FunctionResponse<string> functionResponse = new FunctionResponse<string>();
                        functionResponse.Success = false;

                        if (driver.UseExternalExecution)
                        {
                            FunctionResponse<ScaleResponse> externResponse = ExecuteExternaly(scaleConfig.IdDriver, scaleConfig.ScaleGuid, ExecutionType.ReadWeight);
                            if (externResponse.Success)
                            {
                                // The helper wraps the whole FunctionResponse<string> as JSON, so
                                // it is deserialised as is rather than built here.
                                functionResponse = JsonConvert.DeserializeObject<FunctionResponse<string>>(externResponse.ResponseData.Data);
                            }
                        }
                        else
                        {
                            functionResponse = ((IScaleReadWeightDriver)driver).ReadWeight(scaleConfig.ScaleGuid);
                        }

                        if (functionResponse.Success)
                        {
                            decimal weight;
                            // Example: "1.250" parses to 1.250 and is returned; "0.000", or a
                            // string that gives no positive decimal, makes the loop try the next
                            // scale.
                            StringUtils.TryGetDecimal(functionResponse.ResponseData, out weight);
                            if (weight > 0)
                            {
                                // The driver's response, including its weight string, is returned
                                // unchanged.
                                response = functionResponse;
                                break;
                            }
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Resets every scale of this shop or shop 0 that has ResetOnClose set, with no
        /// confirmation, and gathers their unprocessed tickets into one list.
        /// </summary>
        public FunctionResponse<List<ScaleTicket>> ResetScales()
        {
            // Starts as a success with an empty list; Reset appends tickets and errors for each
            // scale into this single shared response.
            FunctionResponse<List<ScaleTicket>> response = new FunctionResponse<List<ScaleTicket>> { Success = true, ResponseData = new List<ScaleTicket>() };
            foreach (ScaleDriverConfig scaleConfig in Scales)
            {
                if (scaleConfig.IdShop == 0 || scaleConfig.IdShop == IniFile.TerminalConfiguration.IdShop)
                {
                    IScaleDriver driver = GetDriverForId(scaleConfig.IdDriver);
                    if (driver != null && scaleConfig.ResetOnClose)
                    {
                        Reset(response, driver, scaleConfig);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Asks the user to confirm, then resets one scale and returns its unprocessed tickets; a
        /// missing driver returns success with an empty list and asks nothing.
        /// </summary>
        public FunctionResponse<List<ScaleTicket>> ResetScale(ScaleDriverConfig scaleDC)
        {
            FunctionResponse<List<ScaleTicket>> response = new FunctionResponse<List<ScaleTicket>> { Success = true, ResponseData = new List<ScaleTicket>() };
            
            IScaleDriver driver = GetDriverForId(scaleDC.IdDriver);
            if (driver != null)
            {
                // The confirmation text differs for drivers that can reset the device and those
                // that cannot, because only the former reach the device in Reset.
                bool isResetDriver = driver is IScaleResetDriver;
                string message = "";
                if (isResetDriver)
                {
                    message = Language.Translate(45657);
                }
                else
                {
                    message = Language.Translate(45658);
                }
                // No is the default answer, so dismissing the dialog without choosing does not
                // reset.
                if (MessageDispatcher.Show(message, Language.Translate(45654) + " - " + scaleDC.ScaleName, MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes)
                {
                    Reset(response, driver, scaleDC);
                }
                else
                {
                    // A refusal becomes a failure carrying one error and returns early, so it is
                    // not shown by the check below; callers display it.
                    response.Success = false;
                    response.ErrorList = new List<string>();
                    response.AppendError(Language.Translate(14241));
                    return response;
                }
            }

            // Shows errors that Reset appended, for example when the device reset failed.
            if (!response.Success)
            {
                response.ShowErrorMessage();
            }
            return response;
        }

        /// <summary>
        /// Order matters: tickets are first pulled from the scale into the store, then the device
        /// is reset, then the unprocessed tickets are collected and finally the scale's stored
        /// tickets are deleted.
        /// </summary>
        private void Reset(FunctionResponse<List<ScaleTicket>> response, IScaleDriver driver, ScaleDriverConfig scaleDC)
        {
            FunctionResponse functionResponse = new FunctionResponse(true);
            
            // The result is ignored, so a failed read does not stop the reset.
            ReadAllTickets(scaleDC.ScaleGuid);
            
            // For drivers without IScaleResetDriver, functionResponse stays successful, so only
            // the local collect and delete steps run.
            if (driver is IScaleResetDriver)
            {
                if (driver.UseExternalExecution)
                {
                    FunctionResponse<ScaleResponse> externResponse = ExecuteExternaly(scaleDC.IdDriver, scaleDC.ScaleGuid, ExecutionType.Reset);
                    if (externResponse.Success)
                    {
                        // When the external call itself fails, functionResponse is marked as
                        // failed.
                        functionResponse = JsonConvert.DeserializeObject<FunctionResponse>(externResponse.ResponseData.Data);
                    }
                    else
                    {
                        functionResponse.Success = false;
                    }
                }
                else
                {
                    functionResponse = ((IScaleResetDriver)driver).Reset(scaleDC.ScaleGuid);
                }
            }
            
            if (functionResponse.Success)
            {
                // Only tickets of this terminal's shop that are not processed yet are returned to
                // the caller.
                var tickets = GetAllTicketsNotProcessed(scaleDC.ScaleGuid);
                
                response.ResponseData.AddRange(tickets);

                // Deletes all stored tickets of the scale, whatever their shop or state, after
                // they were collected above; the boolean result is ignored.
                DeleteAllTickets(scaleDC.ScaleGuid);
            }
            else
            {
                // The failed scale's name goes into the error; its tickets stay in the store
                // because the delete is skipped.
                response.AppendError(Language.Translate(45656) + ": " + scaleDC.ScaleName);
            }
        }

        /// <summary>
        /// Unlike most ticket access here, this uses _currentDb directly rather than a clone.
        /// </summary>
        private List<ScaleTicket> GetAllTicketsNotProcessed(Guid scaleGuid)
        {
            ScaleTicketProvider stProvider = new ScaleTicketProvider(_currentDb);

            List<ScaleTicket> tickets = new List<ScaleTicket>();
            tickets = stProvider.GetAllTicketsNotProcessed(scaleGuid, IniFile.TerminalConfiguration.IdShop);
            return tickets;
        }

        /// <summary>
        /// Static, so it builds its own provider on a clone of Db.CurrentDatabase instead of using
        /// the instance's database.
        /// </summary>
        private static bool DeleteAllTickets(Guid scaleGuid)
        {
            ScaleTicketProvider stProvider = new ScaleTicketProvider(Db.CurrentDatabase.Clone());
            bool success = stProvider.DeleteAll(scaleGuid);
            return success;
        }

        /// <summary>
        /// Removes a scale's config and then its driver settings; only when both deletes succeed is
        /// the scale removed from the cached list and the pipe server turned off.
        /// </summary>
        public void DeleteScale(ScaleDriverConfig scaleConfig)
        {
            if (_configProvider.Delete(scaleConfig))
            {
                GenericScaleSettings sSettings = new GenericScaleSettings();
                sSettings.IdDriver = scaleConfig.IdDriver;
                sSettings.ScaleGuid = scaleConfig.ScaleGuid;
                // The driver settings record is identified by driver id and scale Guid, so only
                // this scale's settings are deleted.
                if (_configProvider.Delete(sSettings))
                {
                    // Reading Scales loads the list if needed; the entry is found by Guid, not by
                    // object reference.
                    if(Scales != null && Scales.Count > 0)
                    {
                        int idx = Scales.FindIndex(x => x.ScaleGuid == scaleConfig.ScaleGuid);
                        if (idx >= 0)
                        {
                            Scales.RemoveAt(idx);
                        }
                    }

                    TurnOffPipeServer();
                }
            }
        }

        /// <summary>
        /// Replaces the shared list for all instances; the given list is used as is, so later
        /// changes through this class also change the caller's list. Passing null makes the next
        /// Scales read reload from the store.
        /// </summary>
        public void SetScales(List<ScaleDriverConfig> scales)
        {
            _scales = scales;
        }

        /// <summary>
        /// Used for ticket reads, weight reads and resets, which need no function id or extra data,
        /// so both are sent as empty strings.
        /// </summary>
        public FunctionResponse<ScaleResponse> ExecuteExternaly(string driverId, Guid scaleGuid, ExecutionType executionType)
        {
            return ExecuteExternaly(driverId, scaleGuid, "", "", executionType);
        }

        /// <summary>
        /// Runs a driver operation in the helper process and returns its reply. It never returns
        /// null, and failures come back as errors in the response.
        /// </summary>
        public FunctionResponse<ScaleResponse> ExecuteExternaly(string driverId, Guid scaleGuid, string functionId, string extraData, ExecutionType executionType = ExecutionType.Function)
        {
            FunctionResponse<ScaleResponse> response = new FunctionResponse<ScaleResponse>();
            
            ScaleExternalSettings externalExecution = new ScaleExternalSettings();
            // The request carries the ini file name as well as the driver, scale and operation, so
            // the helper has everything it needs for the call.
            externalExecution.IniFileName = Constant.IniFile;
            externalExecution.DriverId = driverId;
            externalExecution.ScaleGuid = scaleGuid;
            externalExecution.FunctionId = functionId;
            externalExecution.ExtraData = extraData;
            externalExecution.ExecutionType = executionType;
            // The settings are serialised to JSON and then Base64-encoded with the ToBase64
            // extension before being sent over the pipe.
            string toSend = JsonConvert.SerializeObject(externalExecution).ToBase64();
            try
            {
                // The helper is started, if needed, on every call before a new pipe client sends
                // the message.
                StartProcess();
                XDGenericScalesPipe pipe = new XDGenericScalesPipe();
                // The reply is Base64-decoded and deserialised; a failure in start, send or parse
                // is caught below.
                response = JsonConvert.DeserializeObject<FunctionResponse<ScaleResponse>>(pipe.SendMessage(toSend, -1).FromBase64());
            }
            catch (Exception ex)
            {
                // The exception message is appended to the response created at the top, so the
                // caller gets a failed response rather than an exception.
                response.AppendError(ex.Message);
            }
            // Deserialising can yield null, for example from a "null" JSON reply; a fresh response
            // with a fixed error message is returned instead.
            if (response == null)
            {
                response = new FunctionResponse<ScaleResponse>();
                response.AppendError(Language.Translate(39946));
            }

            return response;
        }

        private void StartProcess()
        {
            // The helper is found by process name, so any process named RalnoRa.GenericScales
            // counts as already running. The executable is expected in the current working
            // directory.
            if (Platform.GetProcessesByName("RalnoRa.GenericScales").Length == 0)
            {
                // Process.Start returns once the process is launched, and the pipe call in
                // ExecuteExternaly follows straight after; the returned flag is not checked.
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "RalnoRa.GenericScales.exe"),
                    RedirectStandardInput = false,
                    RedirectStandardOutput = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                };
                var res = p.Start();
            }
        }

        /// <summary>
        /// A new pipe client is made for each call; it is used after each saved or deleted scale,
        /// and ExecuteExternaly starts the helper again later if no process with its name is
        /// running.
        /// </summary>
        private void TurnOffPipeServer()
        {
            XDGenericScalesPipe p = new XDGenericScalesPipe();
            p.TurnOffServer();
        }
    }
}
