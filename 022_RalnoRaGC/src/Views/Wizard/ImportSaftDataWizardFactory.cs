/*
 * Runs two modal wizards. The first imports clients, suppliers, items and documents from a SAF-T
 * PT file. Its manager owns the shared settings objects and chooses the path through the slides. A
 * per-entity flag list decides whether each settings slide is active or is passed through with its
 * import switched off. The document-settings and import-process objects receive the manager itself
 * and read the chosen settings back through its read-only properties. The second wizard finds open
 * reports that carry item data, lets the user pick one, maps its fields to items, and shows a
 * mapping-errors slide only when some rows fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;
using static RalnoRa.Framework.Services;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Opens the SAF-T import wizard. The manager's constructor shows the dialog, so the results
    /// are read only after the user closes it.
    /// </summary>
    public class ImportSaftDataWizardFactory : WizardFactory
    {
        public override void ShowManager(out List<object> results, object[] param)
        {
            results = new ImportSaftDataWizardManager().GetResults();
        }
    }

    /// <summary>
    /// The slide order follows ObjectsList: intro, file settings, clients, suppliers, items,
    /// documents, confirmation, import process, log. The navigation code indexes SlidesList with
    /// ObjectsList positions, so the two lists must stay aligned.
    /// </summary>
    public class ImportSaftDataWizardManager : WizardManager
    {
        /// <summary>
        /// Set when the user picks a different file on the file-settings slide. It is cleared once
        /// document settings are produced, or when navigation returns to the file slide or leaves
        /// the document slide backwards.
        /// </summary>
        private bool _filePathChanged;
        /// <summary>
        /// Holds the user's file choice and ImportList. By how RequestNextSlide uses it,
        /// ImportList[0..3] are the flags for clients, suppliers, items and documents.
        /// </summary>
        private SaftImportSettingsObject _importSettings = new SaftImportSettingsObject("importSettings");
        /// <summary>
        /// Collects each step's Result as the user moves forward. The confirmation slide and the
        /// manager's Aux properties read from it.
        /// </summary>
        private SaftImportSettingsConfirmationObject _settings = new SaftImportSettingsConfirmationObject("importSettingsConfirmation");

        public ImportSaftDataWizardManager()
        {
            ObjectsList.Add(new IntroWizardObject("Importar dados do SAFT", "\n\nEste Assistente irá ajudá-lo a importar cliente e artigos\nde um ficheiro SAFT-PT.", null));
            ObjectsList.Add(_importSettings);
            ObjectsList.Add(new SaftEntityImportSettingsObject("clientSettings", true));
            ObjectsList.Add(new SaftEntityImportSettingsObject("supplierSettings", false));
            ObjectsList.Add(new SaftItemImportSettingsObject("itemSettings"));
            ObjectsList.Add(new SaftDocumentImportSettingsObject("documentSettings", this));
            ObjectsList.Add(_settings);
            ObjectsList.Add(new SaftImportProcessObject("importProcess", this));
            ObjectsList.Add(new TasksProcessLogWizardObject(new WizardBarItem("importProcessLog"), null, null));

            // Other wizard objects raise RequestFilePathSlide to send the user back to the file
            // slide. That only works because the handler is attached here, before ShowDialog
            // blocks.
            RequestFilePathSlide += new EventHandler(GoToFilePathSlide);
            ShowDialog("Importar dados do SAFT", 610, 300, true, true, true);
        }

        /// <summary>
        /// Walks backwards over every step whose import flag is off, so the user lands on the
        /// nearest active step. For example, from itemSettings with suppliers off and clients on:
        /// the loop checks i=1 (off) and moves to supplierSettings, then checks i=0 (on) and the
        /// base call steps back to clientSettings.
        /// </summary>
        public override void RequestPreviousSlide()
        {
            switch(Slide.KeyId)
            {
                case "supplierSettings":
                    // The loop upper bound is the flag index of the step just before the current
                    // one. Each false flag moves one slide back through GetPreviousSlide, and the
                    // next iteration tests the flag of the step before that.
                    for (int i = 0; i >= 0; --i)
                    {
                        if (_importSettings.ImportList[i])
                        {
                            base.RequestPreviousSlide();
                            return;
                        }
                        else
                        {
                            GetPreviousSlide();
                        }
                    }
                    // Reached when every earlier flag was false. The final base call below then
                    // steps back from the first entity slide to the file-settings slide.
                    break;
                case "itemSettings":
                    for (int i = 1; i >= 0; --i)
                    {
                        if (_importSettings.ImportList[i])
                        {
                            base.RequestPreviousSlide();
                            return;
                        }
                        else
                        {
                            GetPreviousSlide();
                        }
                    }
                    break;
                case "documentSettings":
                    // Leaving the document slide backwards clears the change flag, so that slide
                    // does not treat an old file change as new when it is reached again.
                    _filePathChanged = false;
                    for (int i = 2; i >= 0; --i)
                    {
                        if (_importSettings.ImportList[i])
                        {
                            base.RequestPreviousSlide();
                            return;
                        }
                        else
                        {
                            GetPreviousSlide();
                        }
                    }
                    break;
                case "importSettingsConfirmation":
                    for (int i = 3; i >= 0; --i)
                    {
                        if (_importSettings.ImportList[i])
                        {
                            base.RequestPreviousSlide();
                            return;
                        }
                        else
                        {
                            GetPreviousSlide();
                        }
                    }
                    break;
            }

            base.RequestPreviousSlide();
        }

        /// <summary>
        /// Stores each slide's Result in _settings, then moves forward. A step whose flag is off is
        /// still visited: GetNextSlide selects it, its import switch is set to false, and a
        /// recursive call reads its Result and moves on again. This way disabled steps also record
        /// a value, and any run of disabled steps is passed over in one click.
        /// </summary>
        public override void RequestNextSlide()
        {
            switch (Slide.KeyId)
            {
                case "importSettings":
                    // Result of the file slide is taken as the chosen path. A change marks the
                    // file as new and unloads any document-settings slide already built, so that
                    // slide reloads its data for the new file.
                    string newFilePath = Slide.Result.ToString();
                    if (_settings.FilePath != newFilePath) {
                        _filePathChanged = true;
                        _settings.FilePath = newFilePath;
                        IWizardSlide documentSettingsSlide = SlidesList.FirstOrDefault(x => x is SaftDocumentImportSettingsSlide);
                        if (documentSettingsSlide != null)
                            documentSettingsSlide.SlideUnLoaded();
                    }
                    // ImportList[0] decides whether the clients slide is active. The cast
                    // afterwards assumes the slide reached is the entity settings slide.
                    if (_importSettings.ImportList[0])
                    {
                        base.RequestNextSlide();
                        ((SaftEntityImportSettingsSlide)Slide).ImportEntity = true;
                    }
                    else
                    {
                        GetNextSlide();
                        ((SaftEntityImportSettingsSlide)Slide).ImportEntity = false;
                        // The recursive call runs with the clients slide current, so its case
                        // stores ClientsSettings and checks the suppliers flag in turn.
                        RequestNextSlide();
                    }
                    return;
                case "clientSettings":
                    // Result may be null, since the cast targets a nullable pair.
                    _settings.ClientsSettings = (KeyValuePair<int, KeyValuePair<EntityModel, Entity>>?) Slide.Result;
                    if (_importSettings.ImportList[1])
                    {
                        base.RequestNextSlide();
                        ((SaftEntityImportSettingsSlide)Slide).ImportEntity = true;
                    }
                    else
                    {
                        GetNextSlide();
                        ((SaftEntityImportSettingsSlide)Slide).ImportEntity = false;
                        RequestNextSlide();
                    }
                    return;
                case "supplierSettings":
                    // Same pattern as clients, but the next step is the items slide, so the cast
                    // target and switch change to the item slide.
                    _settings.SuppliersSettings = (KeyValuePair<int, KeyValuePair<EntityModel, Entity>>?)Slide.Result;
                    if (_importSettings.ImportList[2])
                    {
                        base.RequestNextSlide();
                        ((SaftItemImportSettingsSlide)Slide).ImportItem = true;
                    }
                    else
                    {
                        GetNextSlide();
                        ((SaftItemImportSettingsSlide)Slide).ImportItem = false;
                        RequestNextSlide();
                    }
                    return;
                case "itemSettings":
                    // The items flag is tested at ImportList[3], which gates the documents slide
                    // that follows.
                    _settings.ItemsSettings = (KeyValuePair<int, KeyValuePair<EntityModel, ItemBE>>?)Slide.Result;
                    if (_importSettings.ImportList[3]) {
                        base.RequestNextSlide();
                        ((SaftDocumentImportSettingsSlide)Slide).ImportDocument = true;
                    }
                    else
                    {
                        GetNextSlide();
                        ((SaftDocumentImportSettingsSlide)Slide).ImportDocument = false;
                        RequestNextSlide();
                    }
                    return;
                case "documentSettings":
                    // A non-null document settings object means the slide has processed the
                    // current file, so the change flag is reset. On null the flag stays set. The
                    // break lets the base call advance to the confirmation slide.
                    _settings.DocumentsSettings = (SaftDocumentImportSettings)Slide.Result;
                    if (_settings.DocumentsSettings != null)
                        _filePathChanged = false;
                    break;
                case "importSettingsConfirmation":
                    // Advances to the next entry of SlidesList by position, through NextSlide with
                    // its flag arguments, instead of the base navigation.
                    NextSlide(SlidesList.FindIndex(x => x == Slide) + 1, true, false, false, null);
                    return;
                case "importProcess":
                    // The log slide is found by its key. It gets the TasksProcessLog produced by
                    // the import run before NextSlide jumps to its ObjectsList position.
                    TasksProcessLogWizardObject importProcessLogObject = (TasksProcessLogWizardObject)ObjectsList.FirstOrDefault(x => x.KeyId == "importProcessLog");
                    importProcessLogObject.Log = (TasksProcessLog)Slide.Result;
                    NextSlide(ObjectsList.IndexOf(importProcessLogObject), false, true, false, null);
                    return;
            }

            base.RequestNextSlide();
        }

        /// <summary>
        /// Closing is allowed on any slide except the import process. There the process slide's
        /// CancelRequest, given whether Cancel was pressed, decides whether the wizard may close.
        /// </summary>
        public override bool OnClose(bool cancelButton = false)
        {
            return
                Slide.KeyId != "importProcess" ?
                    true :
                    (Slide == null || !(Slide is SaftImportProcessSlide) || ((SaftImportProcessSlide)Slide).CancelRequest(cancelButton));
        }

        #region Aux
        /// <summary>
        /// These read-only views of _settings are what the document-settings and process objects
        /// see through the manager reference passed to them.
        /// </summary>
        public string FilePath { get { return this._settings.FilePath; } }
        public bool FilePathChanged { get { return this._filePathChanged; } }
        public AuditFile Saft { get { return _settings.Saft; } }
        public KeyValuePair<int, KeyValuePair<EntityModel, Entity>>? ClientsSettings { get { return _settings.ClientsSettings; } }
        public KeyValuePair<int, KeyValuePair<EntityModel, Entity>>? SuppliersSettings { get { return _settings.SuppliersSettings; } }
        public KeyValuePair<int, KeyValuePair<EntityModel, ItemBE>>? ItemsSettings { get { return _settings.ItemsSettings; } }
        public SaftDocumentImportSettings DocumentsSettings { get { return _settings.DocumentsSettings; } }

        /// <summary>
        /// The wrappers below let slides that hold the manager enable or disable the navigation
        /// panel and individual buttons, for example while an import runs.
        /// </summary>
        public bool IsNavigationPanelEnabled
        {
            get { return NavigationPanel.IsEnabled; }
            set { NavigationPanel.IsEnabled = value; }
        }

        public bool IsButtonPreviousEnabled
        {
            get { return ButtonPrevious.IsEnabled; }
            set { ButtonPrevious.IsEnabled = value; }
        }

        public bool IsButtonNextEnabled
        {
            get { return ButtonNext.IsEnabled; }
            set { ButtonNext.IsEnabled = value; }
        }

        public bool IsButtonFinishEnabled
        {
            get { return ButtonFinish.IsEnabled; }
            set { ButtonFinish.IsEnabled = value; }
        }

        public bool IsButtonCancelEnabled
        {
            get { return ButtonCancel.IsEnabled; }
            set { ButtonCancel.IsEnabled = value; }
        }

        public EventHandler RequestFilePathSlide;
        /// <summary>
        /// Clears the change flag and jumps to position 1, which is the file-settings object in the
        /// constructor's order.
        /// </summary>
        private void GoToFilePathSlide(object sender, EventArgs e)
        {
            _filePathChanged = false;
            PreviousSlide(1, true, true, false, null);
        }
        #endregion
        #region NextSlideAux
        /// <summary>
        /// Selects the slide one position before the current key in ObjectsList, taken from
        /// SlidesList. It does not call base navigation; callers follow up with another move or a
        /// base call.
        /// </summary>
        private void GetPreviousSlide()
        {
            SetSlide = SlidesList[ObjectsList.FindIndex(x => x.KeyId == Slide.KeyId) - 1];
        }

        /// <summary>
        /// Selects the slide after the current one without base navigation. An existing slide is
        /// reused only if its type matches what the object would create. Otherwise a fresh slide is
        /// created and every later cached slide is dropped, because they were built for a different
        /// path. Past the end of SlidesList, a new slide is created and appended.
        /// </summary>
        private void GetNextSlide()
        {
            int slideIndex = ObjectsList.FindIndex(x => x.KeyId == Slide.KeyId) + 1;
            if (slideIndex < SlidesList.Count)
            {
                if (ObjectsList[slideIndex].GetSlideType() == SlidesList[slideIndex].GetType())
                    SetSlide = SlidesList[slideIndex];
                else
                {
                    SetSlide = ObjectsList[slideIndex].CreateNew();

                    // The last index removed is slideIndex; the stale slide at slideIndex
                    // is removed too, and the new slide takes its place.
                    for (int index = SlidesList.Count - 1; index >= slideIndex; index--)
                        SlidesList.RemoveAt(index);
                    SlidesList.Add(Slide);
                }
            }
            else
            {
                // This branch expects slideIndex to equal SlidesList.Count, so that appending puts
                // the new slide at the same position as its object.
                SetSlide = ObjectsList[slideIndex].CreateNew();
                SlidesList.Add(Slide);
            }
        }
        #endregion
    }

    /// <summary>
    /// A leading bool parameter becomes returnLines. Anything else, including a missing parameter,
    /// gives false.
    /// </summary>
    public class ItemsImportFromReportWizardFactory : WizardFactory
    {
        public override void ShowManager(out List<object> results, object[] param)
        {
            if (param != null && param.Count() > 0 && param[0] is bool)
                results = new ItemsImportFromReportWizardManager((bool)param[0]).GetResults();
            else
                results = new ItemsImportFromReportWizardManager(false).GetResults();
        }
    }

    /// <summary>
    /// _reports is filled before the GUI is built, and _report is the report chosen for field
    /// mapping. The errors slide is always in ObjectsList, but its bar item appears only after a
    /// mapping produces errors.
    /// </summary>
    public class ItemsImportFromReportWizardManager : WizardManager
    {
        private ReportViewModel _report;
        private System.Windows.FrameworkElement _extraInfoGui;
        private List<ReportViewModel> _reports = new List<ReportViewModel>();
        /// <summary>
        /// Created once and reused, so its BarItem can be added and removed as the user moves
        /// between settings and errors.
        /// </summary>
        private ItemReportFieldsMappingErrorsWizardObject _errorsObject = new ItemReportFieldsMappingErrorsWizardObject(new WizardBarItem("errors", Language.Translate(44148), Language.Translate(44149)));

        public ItemsImportFromReportWizardManager(bool returnLines)
        {
            // Must run before BuildExtraGui, which reads _reports to decide which panel to build.
            FindOpenReportsWithItems();
            BuildExtraGui(returnLines);
            BarItems.Add(new WizardBarItem("Intro", Language.Translate(44150), null));
            BarItems.Add(new WizardBarItem("settings", Language.Translate(44151), null));

            // The post-increment hands BarItems[0] to the intro object and BarItems[1] to the
            // mapping object.
            int count = 0;
            ObjectsList.Add(
                new IntroWizardObject(
                    BarItems[count++],
                    Language.Translate(44152),
                    Language.Translate(44155))
                {
                    MessageMargin = new System.Windows.Thickness(5, -10, 5, 5)
                });
            ObjectsList.Add(
                new ItemReportFieldsMappingWizardObject(
                    BarItems[count++],
                    returnLines));
            ObjectsList.Add(
                _errorsObject);
            
            ShowDialog(Language.Translate(44156), 365, 300, true, true, true);
        }

        #region Aux
        /// <summary>
        /// Collects every loaded view whose view model is a report that exposes item or
        /// item-barcode data. A dynamic report qualifies if any data field has either entity type.
        /// Any other report qualifies if a property of its values type has either type, or carries
        /// an EntityType attribute naming one of them.
        /// </summary>
        private void FindOpenReportsWithItems()
        {
            foreach(IView view in ViewFactoryService.GenericServiceProvider.ViewManager.GetLoadedViews())
            {
                if(view.ViewModel is ReportViewModel)
                {
                    bool found = false;
                    ReportViewModel vm = (ReportViewModel)view.ViewModel;
                    if (vm.Model is Reports.Model.DynamicReport)
                    {
                        found = ((Reports.Model.DynamicReport)vm.Model).Data.Fields.Count(x => x.EntityType == typeof(ItemBE) || x.EntityType == typeof(ItemBarcodeBE)) > 0;
                    }
                    else
                    {
                        foreach (System.Reflection.PropertyInfo pInfo in vm.Model.ValuesType.GetProperties())
                        {
                            // found is overwritten on every property. The breaks exit as soon as a
                            // match appears, so a later non-matching property cannot reset it.
                            found = pInfo.PropertyType == typeof(ItemBE) || pInfo.PropertyType == typeof(ItemBarcodeBE);
                            if (found)
                                break;

                            foreach (object obj in pInfo.GetCustomAttributes(false))
                            {
                                if (obj is RalnoRa.Utils.EntityType)
                                {
                                    RalnoRa.Utils.EntityType entityType = (RalnoRa.Utils.EntityType)obj;
                                    if (entityType.Type == typeof(ItemBE) || entityType.Type == typeof(ItemBarcodeBE))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }

                            if (found)
                                break;
                        }
                    }

                    if (found)
                        _reports.Add(vm);
                }
            }
        }

        /// <summary>
        /// Builds the panel shown under the intro text. With no reports it shows a red warning.
        /// With one report it selects it and names it, and adds a second warning when lines are
        /// required but the report has no values. With several it preselects the first and offers a
        /// list box.
        /// </summary>
        private void BuildExtraGui(bool returnLines)
        {
            System.Windows.Controls.StackPanel sp = new System.Windows.Controls.StackPanel()
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
            };

            if (_reports != null)
            {
                if (_reports.Count == 0) 
                {
                    sp.Children.Add(
                        new System.Windows.Controls.Separator()
                        {
                            Margin = new System.Windows.Thickness(0, 0, 0, 10),
                        });
                    sp.Children.Add(
                        new System.Windows.Controls.Label()
                        {
                            Content = Language.Translate(44159),
                            Foreground = System.Windows.Media.Brushes.Red,
                            FontWeight = System.Windows.FontWeights.DemiBold,
                        });
                }
                else if (_reports.Count == 1)
                {
                    _report = _reports[0];
                    sp.Children.Add(
                        new System.Windows.Controls.Separator()
                        {
                            Margin = new System.Windows.Thickness(0, 0, 0, 10),
                        });
                    sp.Children.Add(
                        new System.Windows.Controls.Label()
                        {
                            Content = Language.Translate(44160),
                        });
                    sp.Children.Add(
                        new System.Windows.Controls.Label()
                        {
                            Content = _report.Title,
                            FontWeight = System.Windows.FontWeights.DemiBold,
                            Margin = new System.Windows.Thickness(10, 5, 0, 0),
                        });
                    if(returnLines && (_report.Model.Values == null || _report.Model.Values.Count == 0))
                    {
                        sp.Children.Add(
                            new System.Windows.Controls.Label()
                            {
                                Content = Language.Translate(44161),
                                Foreground = System.Windows.Media.Brushes.Red,
                                FontWeight = System.Windows.FontWeights.DemiBold,
                                Margin = new System.Windows.Thickness(10, 5, 0, 0),
                            });
                    }
                }
                else if(_reports.Count > 1)
                {
                    _report = _reports[0];
                    System.Windows.Controls.ListBox lb = new System.Windows.Controls.ListBox()
                    {
                        ItemsSource = _reports,
                        SelectionMode = System.Windows.Controls.SelectionMode.Single,
                        Background = System.Windows.Media.Brushes.Transparent,
                        DisplayMemberPath = "Title",
                        Margin = new System.Windows.Thickness(0, 5, 0, 0),
                        MaxHeight = 105,
                    };
                    // A two-way binding to this manager's Report property keeps _report in step
                    // with the list selection. The setter rejects null, so clearing the selection
                    // keeps the last choice.
                    lb.SetBinding(System.Windows.Controls.ListBox.SelectedItemProperty, new System.Windows.Data.Binding("Report") 
                    { 
                        Source = this, 
                        Mode = System.Windows.Data.BindingMode.TwoWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                    });
                    
                    sp.Children.Add(
                        new System.Windows.Controls.Separator()
                        {
                            Margin = new System.Windows.Thickness(0, 0, 0, 10),
                        });
                    sp.Children.Add(
                        new System.Windows.Controls.Label()
                        {
                            Content = Language.Translate(44162),
                        });
                    sp.Children.Add(lb);
                }
            }
            _extraInfoGui = sp;
        }
        #endregion

        public ReportViewModel Report
        {
            get { return _report; }
            set
            {
                // Null and the current value are ignored, so the property-changed event fires only
                // on a real change.
                if (value != null && value != _report)
                {
                    _report = value;
                    RaisePropertyChanged("Report");
                }
            }
        }

        #region Wizard
        /// <summary>
        /// Sets the finish caption, with a NaN width so the button sizes to its text, and places
        /// the report panel in the intro. With exactly one report that has values, or when lines
        /// are not required, the intro is skipped straight away. When the only report lacks
        /// required values, or no report exists and lines are required, Next is hidden so the user
        /// cannot continue.
        /// </summary>
        public override void WizardStarted()
        {
            ButtonFinish.Content = Language.Translate(44165);
            ButtonFinish.Width = double.NaN;

            ((IntroWizardSlide)getWizardSlide("Intro")).SetExtraPanelContent(_extraInfoGui);
            // ObjectsList[1] is the mapping object added in the constructor.
            bool returnLines = ((ItemReportFieldsMappingWizardObject)ObjectsList[1]).ReturnLines;

            if (_reports.Count == 1)
            {
                if (!returnLines || (returnLines && _report.Model.Values != null && _report.Model.Values.Count > 0))
                {
                    RequestNextSlide();
                }
                else
                {
                    ButtonNext.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else if (_reports.Count == 0 && returnLines)
            {
                ButtonNext.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Leaving the errors slide removes its bar item. It then comes back only if the next
        /// mapping run still has errors.
        /// </summary>
        public override void BarItemRequestPreviousSlide(int index)
        {
            if (Slide.KeyId == "errors")
                BarItems.Remove(_errorsObject.BarItem);

            base.BarItemRequestPreviousSlide(index);
        }

        /// <summary>
        /// From the intro, moving on needs a selected report and, when lines are required, at least
        /// one value row. Otherwise a message is shown or nothing happens. The chosen report goes
        /// to the mapping object. From settings, the results are calculated first. Errors add the
        /// errors bar item and fill its list, then navigation continues to it. With no errors the
        /// wizard finishes directly from the mapping slide.
        /// </summary>
        public override void BarItemRequestNextSlide(int index)
        {
            switch (Slide.KeyId)
            {
                case "Intro":
                    {
                        if (_report != null)
                        {
                            ItemReportFieldsMappingWizardObject itemReportFieldsMappingSlideObj = (ItemReportFieldsMappingWizardObject)getWizardObject("settings");
                            if (!itemReportFieldsMappingSlideObj.ReturnLines || (itemReportFieldsMappingSlideObj.ReturnLines && _report.Model.Values != null && _report.Model.Values.Count > 0))
                            {
                                itemReportFieldsMappingSlideObj.Report = _report;
                            }
                            else
                            {
                                System.Windows.MessageBox.Show(Language.Translate(44166));
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    break;
                case "settings":
                    {
                        ItemReportFieldsMappingWizardObject itemReportFieldsMappingSlideObj = (ItemReportFieldsMappingWizardObject)getWizardObject("settings");
                        // CalcResults must run before ItemsError is read, since the error list
                        // comes from that calculation.
                        itemReportFieldsMappingSlideObj.CalcResults();

                        if (itemReportFieldsMappingSlideObj.ItemsError.Count > 0)
                        {
                            BarItems.Add(_errorsObject.BarItem);
                            _errorsObject.List = itemReportFieldsMappingSlideObj.ItemsError;
                        }
                        else
                        {
                            ((ItemReportFieldsMappingWizardSlide)Slide).FinishWizard();
                            return;
                        }
                    }
                    break;
            }

            base.BarItemRequestNextSlide(index);
        }

        public override void SlideLoaded()
        {
            switch (Slide.KeyId)
            {
                case "Intro":
                    break;
                case "settings":
                    {
                        ButtonCancel.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case "errors":
                    {
                        ButtonCancel.Visibility = System.Windows.Visibility.Visible;
                        // Finish on the errors slide is offered only if some items mapped
                        // successfully, so the user can keep those and accept the errors.
                        ButtonFinish.Visibility = ((ItemReportFieldsMappingWizardObject)getWizardObject("settings")).Items.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                    break;
            }
        }

        /// <summary>
        /// Always allows closing, on every slide.
        /// </summary>
        public override bool OnClose(bool cancelButton = false)
        {
            return true;
        }
        #endregion
    }
}
