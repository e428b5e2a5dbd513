/*
 * Turns detail lines with a positive quantity into production orders, grouping them by item key
 * and attribute code. The constructor builds these groups, registers six wizard steps with one
 * wizard object each and opens the dialog. The navigation overrides copy the chooser's selection
 * into _selectedData and queue one background worker per selected group, running GeneratePO and
 * then SavePO. They also prepare a single print option for the print step. GeneratePO can split a
 * group into several orders of the item's composite production quantity, each in its own time
 * window, and MakePO builds each order. _log, _poPresenter and _stockProvider are shared by these
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Views.UserControls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Presenter;
using RalnoRa.Business;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Each step is identified by the KeyId string given to its bar item, and the slide handlers
    /// below switch on those strings.
    /// </summary>
    public class ProductionOrders_From_NE_WizardManager : WizardManager
    {
        /// <summary>
        /// One group of detail lines that share an item key and attribute code, bound to the
        /// chooser through INotifyPropertyChanged.
        /// </summary>
        public class POSettings : INotifyPropertyChanged
        {
            /// <summary>
            /// Difference between the total the user set and the sum of the reference quantities,
            /// so the total can be edited without changing any reference line.
            /// </summary>
            private decimal _extraQuantity;

            public string Id { get { return GetId(KeyId, AttributeCode); } }
            public string KeyId { get; set; }
            public string Description { get; set; }
            public string AttributeCode { get; set; }
            public List<ProductionOrderNEDetailData> References { get; set; }

            /// <summary>
            /// Example: references of 3 and 5 give a sum of 8, and setting 10 stores 2 as the
            /// extra. If CalcDetailsQuantity later lowers the references to a sum of 4, the total
            /// reads 6.
            /// </summary>
            public decimal TotalQuantity
            {
                get { return References.Sum(x => x.ReferenceQuantity) + _extraQuantity; }
                set
                {
                    _extraQuantity = value - References.Sum(x => x.ReferenceQuantity);
                    RaisePropertyChanged("TotalQuantity");
                }
            }

            /// <summary>
            /// Stock figures come from the first reference, since every line in a group has the
            /// same item and attribute; groups built by the constructor always start with one
            /// reference.
            /// </summary>
            public decimal ActualStock { get { return References.FirstOrDefault().ActualStock; } }
            public decimal MinimumStock { get { return References.FirstOrDefault().MinimumStock; } }
            public decimal RestockStock { get { return References.FirstOrDefault().RestockStock; } }

            /// <summary>
            /// Builds the grouping key, for example "{A1} RED" from key A1 and attribute RED; the
            /// constructor and the selection lookup both depend on this exact format.
            /// </summary>
            public static string GetId(string keyId, string attributeCode) { return "{" + keyId + "} " + attributeCode; }

            public event PropertyChangedEventHandler PropertyChanged;

            public void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
            }
        }

        /// <summary>
        /// Pairs a group's settings with its composition control, whose GetDocumentDetailResult
        /// supplies the component lines, and with the orders that GeneratePO creates for it.
        /// </summary>
        public class POInfo
        {
            public POInfo(POSettings poSettings)
            {
                Settings = poSettings;
                POList = new List<ProductionOrder>();
            }

            public POSettings Settings { get; internal set; }
            public ItemCompositeInfoEventArgs Args { get; set; }
            public CompositeInfoUC Control { get; set; }
            public List<ProductionOrder> POList { get; set; }
        }

        /// <summary>
        /// Property bag for the values used to mail a document: engine, layout options, copy
        /// recipients, file path, subject and body.
        /// </summary>
        public class SendMailHelper
        {
            public HtmlMailingEngine HtmlEngine { get; set; }
            public PrintLayoutOpt Settings { get; set; }
            public string[] ccRecipients { get; set; }
            public string FilePath { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }
        }

        /// <summary>
        /// Log shared by GeneratePO, SavePO and WriteLogResume; the summary counts its detailed
        /// lines by operation and status text.
        /// </summary>
        private TasksProcessLog _log;

        private ProductionOrdersFromNEsettingsWizardObject _settings;
        /// <summary>
        /// Last calculation mode applied on the chooser slide; reference quantities are recomputed
        /// only when the settings step holds a different mode.
        /// </summary>
        private ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode _calcMode;
        /// <summary>
        /// Every group built from the input lines, keyed by POSettings.GetId.
        /// </summary>
        private Dictionary<string, POInfo> _allData;
        /// <summary>
        /// Subset of _allData chosen on the chooser slide; rebuilt each time the user moves on to
        /// the composition step.
        /// </summary>
        private Dictionary<string, POInfo> _selectedData;

        private ProductionOrderPresenter _poPresenter;
        private LayoutPresenter _layoutPresenter;
        private ItemStockProvider _stockProvider;

        private SendMailHelper _smh;

        private Button _printButton;
        private Button _sendCustomMailButton;

        private GroupBox _htmlLayoutsPanel;
        private ComboBoxEdit _htmlLayoutsCombo;
        private Layout _selectedHtmlLayout;
        private Layout _modifiedHtmlLayout;

        public ProductionOrders_From_NE_WizardManager(List<ProductionOrderNEDetailData> lines)
        {
            // The timestamp text depends on the current culture, so slash, colon and space are
            // replaced with hyphens to keep the log name free of them.
            _log = new TasksProcessLog("generatePOfromNE-" + DateTime.Now.ToString().Replace("/", "-").Replace(":", "-").Replace(" ", "-"));
            _allData = new Dictionary<string, POInfo>();
            _selectedData = new Dictionary<string, POInfo>();
            _layoutPresenter = new LayoutPresenter();

            foreach (ProductionOrderNEDetailData li in lines)
            {
                // Lines with zero or negative quantity are dropped and never reach any group.
                if (li.Quantity > 0)
                {
                    // The reference quantity starts as the full quantity; CalcDetailsQuantity may
                    // later lower it by the stock it can cover.
                    li.ReferenceQuantity = li.Quantity;

                    string key = POSettings.GetId(li.ItemKeyId, li.AttributeCode);
                    // A line with an existing key joins that group, which keeps the description of
                    // the first line seen.
                    if (_allData.ContainsKey(key)) { _allData[key].Settings.References.Add(li); }
                    else
                    {
                        _allData.Add(key, new POInfo(new POSettings()
                        {
                            KeyId = li.ItemKeyId,
                            Description = li.ItemDescription,
                            AttributeCode = li.AttributeCode,
                            References = new List<ProductionOrderNEDetailData>() { li }
                        }));
                    }
                }
            }

            // Six steps in this fixed order; the KeyId strings are the ones matched in
            // BarItemRequestPreviousSlide, BarItemRequestNextSlide and SlideLoaded.
            BarItems.Add(new WizardBarItem("settings_chooser", Language.Translate(44167), Language.Translate(44168)));
            BarItems.Add(new WizardBarItem("production_order_chooser", Language.Translate(44169), Language.Translate(44170)));
            BarItems.Add(new WizardBarItem("production_order_composition", Language.Translate(44171), Language.Translate(44172)));
            BarItems.Add(new WizardBarItem("process_viewer", Language.Translate(44173), Language.Translate(44174)));
            BarItems.Add(new WizardBarItem("log_viewer", Language.Translate(44175), Language.Translate(44176)));
            BarItems.Add(new WizardBarItem("print_options", Language.Translate(44177), Language.Translate(44178)));

            // pos pairs each wizard object with the bar item at the same index, so ObjectsList and
            // BarItems stay aligned and an index means the same step in both.
            int pos = 0;
            _settings = new ProductionOrdersFromNEsettingsWizardObject(BarItems[pos++]);
            ObjectsList.Add(_settings);
            // The chooser receives the settings of every group; the list it returns as Result is
            // mapped back to _allData by Id.
            ObjectsList.Add(new ProductionOrdersFromNEchooserWizardObject(BarItems[pos++], _allData.Values.Select(x => x.Settings).ToList()));
            ObjectsList.Add(new ProductionOrdersDetailsCompositionWizardObject(BarItems[pos++]));
            ObjectsList.Add(new TasksProcessWizardObject(BarItems[pos++]));
            ObjectsList.Add(new TasksProcessLogWizardObject(BarItems[pos++], _log, Language.Translate(36)));
            // Print options are restricted to ProductionOrder layouts, with the job header and the
            // add and close buttons hidden.
            ObjectsList.Add(new PrintingOptionsWizardObject(BarItems[pos++])
            {
                Args = new PrintLayoutOptsRequestEventArgs(typeof(ProductionOrder).GetLayoutPath())
                {
                    Controls = new PrintLayoutControls()
                    {
                        ShowJobHeader = false,
                        EnableAddButton = false,
                        EnableCloseItemButton = false,
                        HideAddButton = true,
                        HideCloseItemButton = true
                    }
                }
            });

            // Opened last, after all steps and objects are registered.
            ShowDialog(Language.Translate(44179), 740, 400, true, true, true);
        }

        /// <summary>
        /// Back navigation is handled only from the chooser and composition steps (through the base
        /// class) and from print options, which may return only to the log step. Requests from any
        /// other step are ignored.
        /// </summary>
        public override void BarItemRequestPreviousSlide(int index)
        {
            switch (Slide.KeyId)
            {
                case "production_order_chooser":
                case "production_order_composition": base.BarItemRequestPreviousSlide(index); break;
                case "print_options":
                    if (ObjectsList != null && ObjectsList.Count >= index && ObjectsList[index] is TasksProcessLogWizardObject)
                    {
                        PreviousSlide(index, false, true, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// The composition step queues the generation work and moves on without calling the base
        /// class. The process step passes on whether any order was generated, and the log step
        /// prepares the print option. The settings and chooser steps fall through to the shared
        /// code below, while unknown steps do nothing.
        /// </summary>
        public override void BarItemRequestNextSlide(int index)
        {
            switch (Slide.KeyId)
            {
                case "production_order_composition":                    
                    if (ObjectsList != null && ObjectsList.Count >= index && ObjectsList[index] is TasksProcessWizardObject && _selectedData.Count > 0)
                    {
                        TasksProcessWizardObject wobj = (TasksProcessWizardObject)ObjectsList[index];
                        // Snapshot of the selected groups; each gets its own worker holding a
                        // generate action and a save action.
                        List<POInfo> keys = _selectedData.Values.ToList();
                        for (int i = 0; i < keys.Count; i++)
                        {
                            BackgroundActionsWorker worker = new BackgroundActionsWorker();
                            worker.AddAction<POInfo>(GeneratePO, keys[i], Language.Translate(44180));
                            // SavePO receives the same list object that GeneratePO fills for this
                            // group, so the orders added by generation are the ones saved.
                            worker.AddAction<List<ProductionOrder>>(SavePO, keys[i].POList, Language.Translate(44182));
                            worker.WorkCanceled += ProcessCanceled;
                            // ProcessFinished is attached only to the last worker so the summary
                            // is written once on completion, while every worker reports a
                            // cancellation.
                            if (i == keys.Count - 1) { worker.WorkCompleted += ProcessFinished; }
                            wobj.Workers.Add(new KeyValuePair<string, BackgroundActionsWorker>(Language.Translate(44183), worker));
                        }

                        // The presenter is bound to the serie chosen in the settings step and is
                        // used by SavePO for numbering and saving.
                        _poPresenter = new ProductionOrderPresenter(_settings.DocumentSerie.Id);
                        // Created once and kept for later runs; MakePO reads average costs through
                        // it.
                        if (_stockProvider == null) { _stockProvider = new ItemStockProvider(); }
                        NextSlide(index);
                    }
                    return;
                case "process_viewer":
                    if (ObjectsList != null && ObjectsList.Count >= index && ObjectsList[index] is TasksProcessLogWizardObject)
                    {
                        // The second argument is true only when at least one selected group has at
                        // least one generated order.
                        NextSlide(index, _selectedData.Where(x => x.Value.POList != null && x.Value.POList.Count > 0).Count() > 0, true);
                    }
                    return;
                case "log_viewer":

                    if (ObjectsList != null && ObjectsList.Count >= index && ObjectsList[index] is PrintingOptionsWizardObject)
                    {
                        PrintingOptionsWizardObject poObj = (PrintingOptionsWizardObject)ObjectsList[index];
                        // Options are created only the first time, so going forward again keeps
                        // what the user chose.
                        if (poObj.Args.PrintLayoutOpts == null)
                        {
                            poObj.Args.PrintLayoutOpts = new List<PrintLayoutOpt>();
                            if (_selectedData.Where(x => x.Value.POList != null && x.Value.POList.Count > 0).Count() > 0)
                            {
                                // A single option is added only when orders exist; PrintDocuments
                                // acts only when exactly one option is present.
                                poObj.Args.PrintLayoutOpts.Add(new PrintLayoutOpt(1, null, null, true, false, false));
                            }
                        }
                    }
                    break;
                case "production_order_chooser":
                case "settings_chooser":
                    break;
                default: return;
            }

            // Shared step for the settings, chooser and log steps. When the next object is the
            // composition step, the chooser's result replaces _selectedData, and Add throws if the
            // result holds the same Id twice.
            IWizardObject obj = ObjectsList[index];
            if (obj.KeyId == "production_order_composition")
            {
                IWizardSlide slide = getWizardSlide("production_order_chooser");
                if (slide != null && slide is ProductionOrdersFromNEchooserWizardSlide)
                {
                    object result = ((ProductionOrdersFromNEchooserWizardSlide)slide).Result;
                    if (result != null && result is List<POSettings>)
                    {
                        _selectedData = new Dictionary<string, POInfo>();

                        ((List<POSettings>)result).ForEach(x => _selectedData.Add(x.Id, _allData[x.Id]));

                        ((ProductionOrdersDetailsCompositionWizardObject)obj).Data = _selectedData;
                    }
                }
            }

            base.BarItemRequestNextSlide(index);
        }

        /// <summary>
        /// On the chooser slide, its button panel is moved into ExtraPanel, and the quantities are
        /// recomputed when the mode has changed. On the print slide, the print button is created
        /// once and added on each load.
        /// </summary>
        public override void SlideLoaded()
        {
            switch (Slide.KeyId)
            {
                case "production_order_chooser":
                    if (Slide is ProductionOrdersFromNEchooserWizardSlide)
                    {
                        ProductionOrdersFromNEchooserWizardSlide poSlide = (ProductionOrdersFromNEchooserWizardSlide)Slide;
                        FrameworkElement feBox = poSlide.ButtonPanel;
                        if (feBox != null) { ExtraPanel.Children.Add(feBox); }

                        if (_calcMode != _settings.QuantityCalc)
                        {
                            _calcMode = _settings.QuantityCalc;

                            // Changing the mode checks every row again and overwrites any
                            // reference quantity set earlier.
                            foreach (ProductionOrdersFromNEchooserWizardSlide.CheckablePOInfo poInfo in poSlide.ProductionOrders)
                            {
                                poInfo.IsChecked = true;

                                switch (_calcMode)
                                {
                                    // TotalQuantity mode offers no stock, so every reference keeps
                                    // its full quantity. The other modes offer actual stock, stock
                                    // above the minimum, or stock above the restock level.
                                    case ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode.TotalQuantity: CalcDetailsQuantity(poInfo.ProductionOrder.References, 0); break;
                                    case ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode.StockQuantity: CalcDetailsQuantity(poInfo.ProductionOrder.References, poInfo.ProductionOrder.ActualStock); break;
                                    case ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode.MimimumStockQuantity: CalcDetailsQuantity(poInfo.ProductionOrder.References, poInfo.ProductionOrder.ActualStock - poInfo.ProductionOrder.MinimumStock); break;
                                    case ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode.RestockQuantity: CalcDetailsQuantity(poInfo.ProductionOrder.References, poInfo.ProductionOrder.ActualStock - poInfo.ProductionOrder.RestockStock); break;
                                }

                                // Notifies with a nested property path so the row's displayed
                                // total refreshes after its references change.
                                poInfo.RaisePropertyChanged("ProductionOrder.TotalQuantity");
                            }
                        }
                    }
                    break;
                case "print_options":
                    if (Slide != null && Slide is PrintingOptionsWizardSlide)
                    {
                        if (_printButton == null)
                        {
                            _printButton = new Button() { Content = Language.Translate(36), Width = 110 };
                            _printButton.Click += PrintDocuments;
                        }
                        ExtraPanel.Children.Add(_printButton);
                    }
                    break;
            }
        }

        /// <summary>
        /// Spends the available stock on the lines in list order, and each line keeps as reference
        /// what stock cannot cover. Example: with 7 available and lines of 5 and 4, the first
        /// becomes 0 with 2 left, and the second becomes 2. A negative amount is treated as 0, so
        /// every line keeps its full quantity.
        /// </summary>
        private void CalcDetailsQuantity(List<ProductionOrderNEDetailData> details, decimal available)
        {
            if (available < 0) { available = 0; }
            foreach (ProductionOrderNEDetailData li in details)
            {
                li.ReferenceQuantity = li.Quantity;

                if (available >= li.Quantity) { li.ReferenceQuantity = 0; available -= li.Quantity; }
                else { li.ReferenceQuantity -= available; available = 0; }

                li.RaisePropertyChanged("ReferenceQuantity");
            }
        }

        /// <summary>
        /// Closing is always allowed, whether or not the cancel button was used.
        /// </summary>
        public override bool OnClose(bool cancelButton = false)
        {
            return true;
        }

        /// <summary>
        /// Worker action for one group. When production calculation is on and the item's batch
        /// quantity is positive and below the total, the group is split into batches. Otherwise one
        /// order spans the settings' production and final dates. An unknown item key or any
        /// exception is logged as a failure with a note.
        /// </summary>
        private void GeneratePO(POInfo data)
        {
            bool succes = true;
            string notes = "";
            try
            {
                if (data.Settings.KeyId != null && GlobalVars.GlobalDictionaryItems.ContainsKey(data.Settings.KeyId))
                {
                    ItemBE parentItem = GlobalVars.GlobalDictionaryItems[data.Settings.KeyId];
                    if (_settings.ProductionCalc && parentItem.CompositeProductionQuantity > 0 && parentItem.CompositeProductionQuantity < data.Settings.TotalQuantity)
                    {
                        // Example: a batch of 10, a total of 25 and a duration of 60 minutes give
                        // orders of 10, 10 and 5 in consecutive 60-minute windows. With a total of
                        // 20 the loop runs once and the final order takes the remaining 10.
                        decimal restant = data.Settings.TotalQuantity;
                        DateTime pdate = _settings.ProductionDate;
                        DateTime fdate;
                        List<SalesDocumentDetail> details = data.Control.GetDocumentDetailResult();
                        List<ProductionOrderNEDetailData> refs = data.Settings.References;

                        do
                        {
                            restant -= parentItem.CompositeProductionQuantity;
                            fdate = pdate;
                            pdate = pdate.AddMinutes(parentItem.CompositeProductionDuration);
                            List<ProductionOrderNEDetailData> set = new List<ProductionOrderNEDetailData>();
                            // Fills one batch from the references: a line larger than the room
                            // left is split, with the clone taking the room and the original
                            // keeping the rest. A smaller line moves whole and its original drops
                            // to zero, and zero lines are skipped. If the references sum to less
                            // than the batch, the set is smaller while the order keeps the full
                            // batch quantity.
                            foreach (ProductionOrderNEDetailData li in refs)
                            {
                                decimal disp = parentItem.CompositeProductionQuantity - set.Sum(x => x.ReferenceQuantity);
                                if (disp == 0) { break; }
                                else if (li.ReferenceQuantity > disp)
                                {
                                    li.ReferenceQuantity -= disp;
                                    ProductionOrderNEDetailData t = li.Clone();
                                    t.ReferenceQuantity = disp;
                                    set.Add(t);
                                }
                                else if (li.ReferenceQuantity > 0)
                                {
                                    set.Add(li.Clone());
                                    li.ReferenceQuantity = 0;
                                }
                            }

                            data.POList.Add(MakePO(data.Settings, parentItem.CompositeProductionQuantity, fdate, pdate, details, set));

                        } while (parentItem.CompositeProductionQuantity < restant);

                        fdate = pdate;
                        pdate = pdate.AddMinutes(parentItem.CompositeProductionDuration);

                        // The final order takes the remaining quantity and only the references
                        // that still have quantity after the batches used them.
                        data.POList.Add(MakePO(data.Settings, restant, fdate, pdate, details, refs.Where(x => x.ReferenceQuantity > 0)));
                    }
                    else
                    {
                        data.POList.Add(MakePO(data.Settings, data.Settings.TotalQuantity, _settings.ProductionDate, _settings.FinalDate, data.Control.GetDocumentDetailResult(), data.Settings.References));
                    }
                }
                else
                {
                    succes = false;
                    notes = Language.Translate(44184) + data.Settings.KeyId;
                }
            }
            catch (Exception ex)
            {
                succes = false;
                notes = ex.Message;
            }

            if (succes)
            {
                _log.Add(new TasksProcessLogLine(Language.Translate(44185), Language.Translate(44186), Language.Translate(40426), data.Settings.KeyId, data.Settings.Description + " " + data.Settings.AttributeCode));
            }
            else
            {
                _log.Add(new TasksProcessLogLine(Language.Translate(44185), Language.Translate(44186), Language.Translate(40427), data.Settings.KeyId, notes));
            }
        }

        private ProductionOrder MakePO(POSettings settings, decimal quantity, DateTime productionDate, DateTime finalDate, IEnumerable<SalesDocumentDetail> details, IEnumerable<ProductionOrderNEDetailData> references)
        {
            ProductionOrder po = new ProductionOrder()
            {
                Guid = Guid.NewGuid(),
                ItemKeyId = settings.KeyId,
                AttributeKey = settings.AttributeCode,
                SerieId = _settings.DocumentSerie.Id,
                CompositeType = CompositeType.Composed,
                ProductionState = ProductionState.ToDo,
                ProductionQuantity = quantity,
                MaterialsWarehouseId = _settings.MaterialWarehouse,
                ProductionWarehouseId = _settings.ProductionWarehouse,
                FinalWarehouseId = _settings.FinalWarehouse,
                CreationDate = _settings.CreationDate,
                ProductionDate = productionDate,
                FinalDate = finalDate,
                Details = new List<ProductionOrderDetail>(),
                DocumentsReferences = new List<DocumentReferenceBE>()
            };

            foreach (SalesDocumentDetail det in details)
            {
                if (det.Item != null)
                {
                    decimal averagePrice;
                    // Uses the average cost in the materials warehouse and falls back to the
                    // item's purchase net price when that cost is zero; _stockProvider is created
                    // in the composition step before any generation runs.
                    ItemStock stock = _stockProvider.Get(det.Item.KeyId, po.MaterialsWarehouseId);
                    if (stock.AverageCostPrice != 0) { averagePrice = stock.AverageCostPrice; }
                    else { averagePrice = det.Item.PurchaseNetPrice; }

                    ProductionOrderDetail pod = new ProductionOrderDetail()
                    {
                        Guid = Guid.NewGuid(),
                        ItemKeyId = det.Item.KeyId,
                        ProductionOrderGuid = po.Guid,
                        Quantity = det.Quantity,
                        StockFlow = det.StockFlow,
                        StockBehaviour = det.StockBehavior,
                        TotalQuantity = det.Quantity * po.ProductionQuantity,
                        ItemUnitPrice = averagePrice
                    };

                    if (det.HasAttributes())
                    {
                        string according = string.Empty;

                        foreach (ItemAttributeElement ati in det.AttributesInfo.Attributes)
                        {
                            string au = ati.GetKey();
                            // Attribute keys are joined with semicolons, for example "S;M" from S
                            // and M.
                            according += (according == string.Empty) ? au : ";" + au;
                        }
                        pod.AttributesKey = according;
                    }

                    po.Details.Add(pod);
                }
            }

            foreach (ProductionOrderNEDetailData r in references)
            {
                po.DocumentsReferences.Add(new DocumentReferenceBE(r.DocumentGuid, r.DetailGuid, r.ReferenceQuantity, po.Guid, Guid.Empty, DocumentRelationType.Composition));
            }

            return po;
        }

        /// <summary>
        /// Numbers each order with a suggested number just before saving it and stops at the first
        /// order that gets no positive number or fails to save. An empty list is logged in the
        /// failure branch with empty notes.
        /// </summary>
        private void SavePO(List<ProductionOrder> documents)
        {
            bool success = true;
            string notes = "";

            int i = 0;
            foreach (ProductionOrder po in documents)
            {
                i++;
                po.Number = _poPresenter.GetNewSugestedNumber(po.SerieId);
                if (po.Number > 0)
                {
                    if (!_poPresenter.Save(po, true))
                    {
                        success = false;
                        // The position of the failing order is named only when there are several
                        // orders.
                        if (documents.Count > 1) { notes = Language.Translate(44191, i.ToString()); }
                        notes += Language.Translate(44192, po.Item.KeyId, po.Item.Description);
                        break;
                    }
                }
                else
                {
                    success = false;
                    notes = Language.Translate(44195);
                    break;
                }
            }

            if (success && documents.Count > 0)
            {
                // On success the log shows the first order's serie and number, or the range from
                // the first to the last number when there are several orders.
                _log.Add(new TasksProcessLogLine(Language.Translate(44185), Language.Translate(44196),
                    Language.Translate(40426), documents[0].Item.KeyId + " - " + documents[0].Item.Description,
                    (documents.Count == 1) ? documents[0].SerieId + "/" + documents[0].Number : (documents[0].SerieId + "/" + documents[0].Number + " - " + documents[0].SerieId + "/" + documents[documents.Count - 1].Number)));
            }
            else
            {
                _log.Add(new TasksProcessLogLine(Language.Translate(44185), Language.Translate(44196),
                    Language.Translate(40427), "", notes));
            }
        }

        /// <summary>
        /// Attached only to the last worker queued, so the summary is written once.
        /// </summary>
        private void ProcessFinished(object sender, EventArgs e)
        {
            WriteLogResume(Language.Translate(44079));
        }

        private void ProcessCanceled(object sender, EventArgs e)
        {
            WriteLogResume(Language.Translate(44080));
        }

        /// <summary>
        /// The summary counts successful save lines, every failure line from generation or saving,
        /// and save operations against the orders generated. Unselected groups keep an empty
        /// POList, so summing over _allData counts only generated orders. The counts compare
        /// translated texts, so they must match the texts used when the lines were logged.
        /// </summary>
        private void WriteLogResume(string str)
        {
            _log.LogResume.Add(Language.Translate(44094) + _log.LogFile);
            _log.LogResume.Add("\n" + Language.Translate(44238) + "\n\t");
            _log.LogResume.Add(Language.Translate(44239) + "\t" + _log.LogDetailed.Count(x => x.Operation == Language.Translate(44196) && x.Status == Language.Translate(40426)).ToString());
            _log.LogResume.Add(Language.Translate(44240) + "\t" + _log.LogDetailed.Count(x => x.Status == Language.Translate(40427)).ToString());
            _log.LogResume.Add(Language.Translate(44097, _log.LogDetailed.Count(x => x.Operation == Language.Translate(44196)).ToString(), _allData.Values.Sum(x => x.POList.Count()).ToString()));
            _log.LogResume.Add(str);
            _log.WriteResume();
        }

        /// <summary>
        /// Acts only when the slide returns exactly one option. When mailing is requested and no
        /// recipient is chosen it stops, and otherwise it queues one print action per generated
        /// order on a single worker and runs it.
        /// </summary>
        private void PrintDocuments(object sender, EventArgs e)
        {
            if (Slide != null && Slide is PrintingOptionsWizardSlide)
            {
                object o = ((PrintingOptionsWizardSlide)Slide).Result;
                if (o != null && o is ObservableCollection<PrintLayoutOpt>)
                {
                    ObservableCollection<PrintLayoutOpt> opts = (ObservableCollection<PrintLayoutOpt>)o;
                    if (opts != null && opts.Count == 1)
                    {
                        List<string> ccRecipients = null;
                        if (opts[0].SendToMail)
                        {
                            RequestMailSelectionEventArgs mailsel = MainWindowViewModel.OnRequestMailSelection(this);
                            if (mailsel.ListMailSelection != null && mailsel.ListMailSelection.Count > 0) { ccRecipients = mailsel.ListMailSelection; }
                            else return;
                        }

                        List<ProductionOrder> documents = new List<ProductionOrder>();
                        foreach (POInfo info in _selectedData.Values)
                        {
                            documents.AddRange(info.POList);
                        }

                        BackgroundActionsWorker worker = new BackgroundActionsWorker();
                        foreach (ProductionOrder doc in documents)
                        {
                            worker.AddAction<Tuple<PrintLayoutOpt, ProductionOrder, List<string>>>(PrintDocument, new Tuple<PrintLayoutOpt, ProductionOrder, List<string>>(opts[0], doc, ccRecipients));
                        }
                        worker.Run();
                    }
                }
            }
        }

        /// <summary>
        /// Every action shares the same option object, so layout content loaded here once is kept
        /// on it and reused for later documents. Printing and export or mail are independent and
        /// both can happen. An exception is written to the log and does not leave the action.
        /// </summary>
        private void PrintDocument(Tuple<PrintLayoutOpt, ProductionOrder, List<string>> info)
        {
            try
            {
                PrintLayoutOpt opt = info.Item1;
                ProductionOrder doc = info.Item2;
                PrintingSetting settings = opt.ToSettings(false, true, true);

                Layout layout = opt.Layout;
                if (layout.Content == null) { _layoutPresenter.FillContent(ref layout); }
                opt.Layout = layout;
                
                if (opt.PrintToPrinter)
                {
                    PrintEngine.Print(doc, opt.Layout, settings);
                }

                if (opt.PrintToPdf || opt.SendToMail)
                {
                    doc.EmailOrExportDocument(opt, null, null, info.Item3, null, true);    
                }
            }
            catch (Exception ex) { RalnoRa.Utils.Log.Write(ex); }
        }
    }
}
