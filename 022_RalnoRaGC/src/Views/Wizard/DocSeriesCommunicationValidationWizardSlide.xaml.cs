/*
 * Shows one wizard step as a flat grid of series rows, with their document natures and document
 * types beneath them. It marks as conflicts the series/nature pairs that have more than one
 * counter, and for each conflicting document lets the user choose an action, a new series number,
 * its description and a replace date. SetViewModel must be called first: the first call creates
 * the columns, and every call rebuilds the rows, hands the conflicting configs to the view model
 * and exposes them through Result. Cell editors bind two-way to each config's Serie object. Their
 * Validate handlers ask the view model for a verdict in two passes keyed by the editor's Tag.
 * Their EditValueChanged handlers queue re-validation of related editors in other rows and write
 * model values back into cells that no longer match.
 */
namespace RalnoRa.GC.Views.Wizard
{
    #region Using Directives

    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Validation;
    using DevExpress.Xpf.Grid;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Threading;
    using RalnoRa.Framework;
    using RalnoRa.GC.Utils;
    using RalnoRa.ViewModel;
    using RalnoRa.Utils;

    #endregion Using Directives

    public partial class DocSeriesCommunicationValidationWizardSlide : UserControl, IWizardSlide
    {
        /// <summary>
        /// Lock target shared by all the Validate and EditValueChanged handlers; each Validate
        /// handler sets its own flag while it runs and clears it afterwards.
        /// </summary>
        private class EditorsLock
        {
            public bool Actions;
            public bool NewSeries;
            public bool NewSeriesDescription;
        }

        /// <summary>
        /// One grid row. Rows form a tree through Id and ParentId inside a flat list: series rows,
        /// nature rows under them, and document rows under natures. Only document rows carry a
        /// Value. Show marks rows of a conflicting series/nature pair and drives both the grid
        /// filter and the editors' enabled state.
        /// </summary>
        private class TreeLine<T>
        {
            public int Id { get; set; }

            public int ParentId { get; set; }

            public string Description { get; set; }

            public bool Show { get; set; }

            public T Value { get; set; }
        }

        /// <summary>
        /// Assigned only by the first SetViewModel call; later calls keep using that first view
        /// model.
        /// </summary>
        SeriesCommunicationWizardViewModel _viewmodel;
        /// <summary>
        /// Conflicting configs keyed as series/nature/document. For example, series 5, nature N1
        /// and document 12 give "5/N1/12". Rebuilt on each SetViewModel call and returned as
        /// Result.
        /// </summary>
        Dictionary<string, SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> _values;
        EditorsLock _editorsLock;
        /// <summary>
        /// Editor currently registered for each conflicting config. SetViewModel fills these
        /// registries with placeholder editors, and the first Validate call from a real cell editor
        /// replaces the entry with that editor. The EditValueChanged handlers then find other rows'
        /// editors here to re-validate them.
        /// </summary>
        Dictionary<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig, ComboBoxEdit> _actionEditors;
        /// <summary>
        /// Same registration scheme for the new series number editors; ComboBox_EditValueChanged
        /// compares the registered editor's EditValue with the model's NewSerie.
        /// </summary>
        Dictionary<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig, TextEdit> _newSerieEditors;
        /// <summary>
        /// Same scheme for the description editors; their EditValue is compared with the model's
        /// description to decide between rewriting the cell and re-validating.
        /// </summary>
        Dictionary<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig, TextEdit> _newSerieDescriptionEditors;


        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;
        public string KeyId { get; set; }
        /// <summary>
        /// This slide supplies no custom next button text and no extra buttons; both return null.
        /// </summary>
        public string NextButtonText { get { return null; } }
        /// <summary>
        /// The dictionary built by the last SetViewModel call, or null before the first call.
        /// </summary>
        public object Result { get { return this._values; } }
        public List<Button> ExtraButtons { get { return null; } }


        public DocSeriesCommunicationValidationWizardSlide(string keyId)
        {
            this.KeyId = keyId;

            InitializeComponent();
        }

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        /// <summary>
        /// The view model's collision check has three values. true blocks navigation and shows an
        /// error message. null shows the view model's Warnings and moves on only if the user
        /// answers Yes. false lets the wizard continue at once.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            bool? colisions = this._viewmodel.VerifyCounterColisions();

            if (colisions == true)
            {
                MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(44645), RalnoRa.Utils.Localization.Language.Translate(33461));
                return false;
            }
            else if (colisions == null)
            {
                return MessageDispatcher.Show(this._viewmodel.Warnings, RalnoRa.Utils.Localization.Language.Translate(33461), MessageButton.YesNo) == MessageResult.Yes;
            }

            return true;
        }

        /// <summary>
        /// Builds the grid from the view model. The editor registries and columns come from Init,
        /// which only the first call runs; every call rebuilds _values and the row list from the
        /// current counters.
        /// </summary>
        public void SetViewModel(SeriesCommunicationWizardViewModel viewModel)
        {
            if (this._viewmodel == null)
            {
                this._viewmodel = viewModel;
                this.Init();
            }

            // Running row Id shared by all three levels, so every row gets a distinct Id starting
            // at 1. For example, series 5 with nature A holding two documents and nature B holding
            // one gives: series 1, A 2, its documents 3 and 4, B 5, and its document 6.
            int count = 1;
            // Stays true only if every nature of every series conflicts. In that case every row
            // has Show set, the filter would hide nothing, and the ShowAll toggle is collapsed at
            // the end. It also stays true when there are no series at all.
            bool allNatures = true;

            //fill mapping for usercontrol counter
            this._values = new Dictionary<string, SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>();
            List<TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>> reportLines = new List<TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>>();
            List<RalnoRa.Entities.DocumentNature> natList = this._viewmodel.Natures;
            string line;

            // GetCountersDictionary(false) groups configs first by series number and then by
            // nature key.
            foreach (KeyValuePair<int, Dictionary<string, List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>>> serie in this._viewmodel.GetCountersDictionary(false))
            {
                TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> serieLine;
                TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> docLine;
                TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> natLine;

                // The series caption uses the SerieDescription of the first config of the series'
                // first nature.
                serieLine = new TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>()
                {
                    Id = count++,
                    Description = "Serie: " + serie.Key.ToString() + " (" + serie.Value.First().Value.First().Serie.SerieDescription + ")"
                };
                reportLines.Add(serieLine);

                foreach (KeyValuePair<string, List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>> nature in serie.Value)
                {
                    // A series/nature pair conflicts when CountersForVerify holds more than one
                    // counter with that series number and nature. Through the OR below, the series
                    // row is shown if any of its natures conflicts.
                    bool show = this._viewmodel.CountersForVerify.Count(x => x.Serie.Serie == serie.Key && x.Nature == nature.Key) > 1;
                    serieLine.Show = serieLine.Show | show;
                    allNatures &= show;

                    line = "Natureza: " + nature.Key;
                    // A description is appended to the nature caption only when the nature list
                    // has a matching key; otherwise only the key is shown.
                    RalnoRa.Entities.DocumentNature n = natList.FirstOrDefault(x => x.KeyId == nature.Key);
                    if (n != null)
                    {
                        line += " (" + n.Description + ")";
                    }

                    natLine = new TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>()
                    {
                        Id = count++,
                        ParentId = serieLine.Id,
                        Description = line,
                        Show = show
                    };
                    reportLines.Add(natLine);

                    foreach (SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig docType in nature.Value)
                    {
                        line = "Documento: " + docType.Doc.ToString();
                        // Document captions get a description from the global document-type list
                        // matched by Id, or show the bare id when there is no match.
                        RalnoRa.Entities.XConfigDocumentsTypesBE doc = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == docType.Doc);
                        if (doc != null)
                        {
                            line += " (" + doc.Description + ")";
                        }

                        // Document rows inherit their nature's Show flag and carry the config that
                        // the cell editors bind to.
                        reportLines.Add(new TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>
                        {
                            Id = count++,
                            ParentId = natLine.Id,
                            Description = line,
                            Show = show,
                            Value = docType
                        });

                        // Only conflicting documents can be edited. They enter _values and get
                        // placeholder editors, which the Validate handlers later replace with the
                        // real cell editors.
                        if (show)
                        {
                            this._values.Add(serie.Key.ToString() + "/" + nature.Key + "/" + docType.Doc.ToString(), docType);

                            this._actionEditors.Add(docType, new ComboBoxEdit());
                            this._newSerieEditors.Add(docType, new TextEdit());
                            this._newSerieDescriptionEditors.Add(docType, new TextEdit());
                        }
                    }
                }
            }

            // The view model receives only the conflicting configs, the same ones exposed through
            // Result.
            this._viewmodel.SetCountersList(this._values.Values.ToList());

            this.DataContext = reportLines;
            // Calls the ShowAll handler directly so the filter matching the toggle's current state
            // is applied before the user touches it.
            this.ShowAll_EditValueChanged(null, null);

            if (allNatures)
            {
                this.ShowAll.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Creates the editor registries and grid columns. It runs only from the first SetViewModel
        /// call, because each call adds the full set of columns to ListControl again.
        /// </summary>
        private void Init()
        {
            this._editorsLock = new EditorsLock();
            this._actionEditors = new Dictionary<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig, ComboBoxEdit>();
            this._newSerieEditors = new Dictionary<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig, TextEdit>();
            this._newSerieDescriptionEditors = new Dictionary<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig, TextEdit>();
            this.Title.Header = this._viewmodel.WizardSlide3Title;
            this.LabelDescription.Content = "Existem conflitos, só pode existir uma natureza para cada série.\nPode ignorar um dos contadores ou então criar uma série nova para essa mesma natureza.";
            this.ShowAll.Content = this._viewmodel.ShowAll;
            // The Description column is read-only text. The editable columns use the Value.Serie
            // path, and GetColumnTemplate binds each editor to RowData.Row.Value.Serie plus the
            // same field name, so each template key must match a Serie property name.
            this.ListControl.Columns.Add(new GridColumn() { FieldName = "Description", Header = this._viewmodel.WizardColumnCounter, Width = 150, ReadOnly = true });
            this.ListControl.Columns.Add(new GridColumn() { FieldName = "Value.Serie.Action", Header = this._viewmodel.WizardColumnAction, Width = 65, CellTemplate = this.GetColumnTemplate("Action") });
            this.ListControl.Columns.Add(new GridColumn() { FieldName = "Value.Serie.NewSerie", Header = this._viewmodel.WizardColumnNewSerie, Width = 65, CellTemplate = this.GetColumnTemplate("NewSerie") });
            this.ListControl.Columns.Add(new GridColumn() { FieldName = "Value.Serie.NewSerieDescription", Header = this._viewmodel.WizardColumnNewSerieDescription, Width = 100, CellTemplate = this.GetColumnTemplate("NewSerieDescription") });
            this.ListControl.Columns.Add(new GridColumn() { FieldName = "Value.Serie.ReplaceDate", Header = this._viewmodel.WizardColumnReplaceDate, Width = 60, CellTemplate = this.GetColumnTemplate("ReplaceDate") });
            // Hidden column holding the Show flag that the ShowAll filter criterion refers to.
            this.ListControl.Columns.Add(new GridColumn() { FieldName = "Show", Header = "", ReadOnly = true, Visible = false });
        }

        /// <summary>
        /// Builds the cell template for one editable column. The known fields are Action, NewSerie,
        /// NewSerieDescription and ReplaceDate; any other value returns null. Every template shares
        /// the settings at the end, including a two-way EditValue binding to the matching property
        /// of the row's Serie object.
        /// </summary>
        private DataTemplate GetColumnTemplate(string field)
        {
            FrameworkElementFactory root = null;

            #region Editors

            switch (field)
            {
                case "Action":
                    /// action
                    root = new FrameworkElementFactory(typeof(ComboBoxEdit));
                    // Items come from the SerieCommunicationAction enum through
                    // EnumToComboConverter. ValueMember Key and DisplayMember Value pick the parts
                    // of each converted item. The validate handler casts the selected value back
                    // to SerieCommunicationAction.
                    root.SetValue(ComboBoxEdit.ItemsSourceProperty, new EnumToComboConverter().Convert(typeof(SeriesCommunicationWizardViewModel.SerieCommunicationAction), null, @"MatchEnum", null));
                    root.SetValue(ComboBoxEdit.ValueMemberProperty, @"Key");
                    root.SetValue(ComboBoxEdit.DisplayMemberProperty, @"Value");
                    // The action can only be picked from the list, not typed.
                    root.SetValue(ButtonEdit.IsTextEditableProperty, false);
                    // Editor buttons depend on the row's Value through NullToBoolConverter, which
                    // tells document rows apart from series and nature header rows.
                    root.SetBinding(ButtonEdit.ShowEditorButtonsProperty, new Binding() { Path = new PropertyPath(@"RowData.Row.Value"), Converter = new NullToBoolConverter(), Mode = BindingMode.OneWay });
                    // Enabled state combines the row's Show flag and the Value check through
                    // MultiBoolAndConverter.
                    MultiBinding enabledBinding = new MultiBinding() { Converter = new MultiBoolAndConverter(), Mode = BindingMode.OneWay };
                    enabledBinding.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Show"), Mode = BindingMode.OneWay });
                    enabledBinding.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Value"), Converter = new NullToBoolConverter(), Mode = BindingMode.OneWay });
                    root.SetBinding(ComboBoxEdit.IsEnabledProperty, enabledBinding);
                    // Handlers attached on the factory apply to every generated cell editor; they
                    // are the entry points of the two-pass validation and the cross-row updates.
                    root.AddHandler(ComboBoxEdit.ValidateEvent, new ValidateEventHandler(this.ComboBox_Validate));
                    root.AddHandler(ComboBoxEdit.EditValueChangedEvent, new EditValueChangedEventHandler(this.ComboBox_EditValueChanged));
                    break;

                case "NewSerie":
                    /// new serie
                    root = new FrameworkElementFactory(typeof(TextEdit));
                    // Accepts only whole numbers without a leading zero. For example, "7" and "10"
                    // pass, while "0" and "05" do not. The validate handler reads the value as
                    // an int.
                    root.SetValue(TextEdit.MaskProperty, "[1-9]+\\d*");
                    root.SetValue(TextEdit.MaskTypeProperty, MaskType.RegEx);
                    root.SetValue(TextEdit.MaskUseAsDisplayFormatProperty, true);
                    // The number editor's enabled state adds a third input to the Show and Value
                    // checks: the row's Action compared with ChangeSerie by
                    // MatchValueToParameterConveter.
                    MultiBinding enabledBinding2 = new MultiBinding() { Converter = new MultiBoolAndConverter(), Mode = BindingMode.OneWay };
                    enabledBinding2.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Show"), Mode = BindingMode.OneWay });
                    enabledBinding2.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Value"), Converter = new NullToBoolConverter(), Mode = BindingMode.OneWay });
                    enabledBinding2.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Value.Serie.Action"), Converter = new RalnoRa.UI.Utils.MatchValueToParameterConveter(), ConverterParameter = SeriesCommunicationWizardViewModel.SerieCommunicationAction.ChangeSerie, Mode = BindingMode.OneWay });
                    root.SetBinding(ComboBoxEdit.IsEnabledProperty, enabledBinding2);
                    // NewSerie_Validate checks the number with the view model, and
                    // NewSerie_EditValueChanged re-validates other rows after a change.
                    root.AddHandler(ComboBoxEdit.ValidateEvent, new ValidateEventHandler(this.NewSerie_Validate));
                    root.AddHandler(ComboBoxEdit.EditValueChangedEvent, new EditValueChangedEventHandler(this.NewSerie_EditValueChanged));
                    break;

                case "NewSerieDescription":
                    /// new serie description
                    root = new FrameworkElementFactory(typeof(TextEdit));
                    // Same three-input enabled rule as the new series number editor.
                    MultiBinding enabledBinding3 = new MultiBinding() { Converter = new MultiBoolAndConverter(), Mode = BindingMode.OneWay };
                    enabledBinding3.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Show"), Mode = BindingMode.OneWay });
                    enabledBinding3.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Value"), Converter = new NullToBoolConverter(), Mode = BindingMode.OneWay });
                    enabledBinding3.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Value.Serie.Action"), Converter = new RalnoRa.UI.Utils.MatchValueToParameterConveter(), ConverterParameter = SeriesCommunicationWizardViewModel.SerieCommunicationAction.ChangeSerie, Mode = BindingMode.OneWay });
                    root.SetBinding(ComboBoxEdit.IsEnabledProperty, enabledBinding3);
                    // The description editor uses the same handler pair; its validation can report
                    // either a critical error or a warning.
                    root.AddHandler(ComboBoxEdit.ValidateEvent, new ValidateEventHandler(this.NewSerieDescription_Validate));
                    root.AddHandler(ComboBoxEdit.EditValueChangedEvent, new EditValueChangedEventHandler(this.NewSerieDescription_EditValueChanged));
                    break;

                case "ReplaceDate":
                    /// replace date
                    root = new FrameworkElementFactory(typeof(DateEdit));
                    // The earliest selectable date is today, fixed when this template is built.
                    root.SetValue(DateEdit.MinValueProperty, new Date(DateTime.Today).DateTimeValue);
                    root.SetBinding(ButtonEdit.ShowEditorButtonsProperty, new Binding() { Path = new PropertyPath(@"RowData.Row.Value"), Converter = new NullToBoolConverter(), Mode = BindingMode.OneWay });
                    // Same enabled rule as the other editors that depend on ChangeSerie. No
                    // validate or change handlers are attached here; ComboBox_EditValueChanged
                    // writes this cell from the model instead.
                    MultiBinding enabledBinding4 = new MultiBinding() { Converter = new MultiBoolAndConverter(), Mode = BindingMode.OneWay };
                    enabledBinding4.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Show"), Mode = BindingMode.OneWay });
                    enabledBinding4.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Value"), Converter = new NullToBoolConverter(), Mode = BindingMode.OneWay });
                    enabledBinding4.Bindings.Add(new Binding() { Path = new PropertyPath(@"RowData.Row.Value.Serie.Action"), Converter = new RalnoRa.UI.Utils.MatchValueToParameterConveter(), ConverterParameter = SeriesCommunicationWizardViewModel.SerieCommunicationAction.ChangeSerie, Mode = BindingMode.OneWay });
                    root.SetBinding(ComboBoxEdit.IsEnabledProperty, enabledBinding4);
                    break;
            }

            #endregion Editors

            if (root != null)
            {
                // Validation runs on every keystroke and on Enter. AllowLeaveEditor lets the user
                // leave a cell that still shows an error.
                root.SetValue(BaseEdit.ValidateOnTextInputProperty, true);
                root.SetValue(BaseEdit.ValidateOnEnterKeyPressedProperty, true);
                root.SetValue(BaseEdit.InvalidValueBehaviorProperty, InvalidValueBehavior.AllowLeaveEditor);
                root.SetValue(BaseEdit.ShowBorderProperty, false);
                // PropertyChanged writes each edit into the Serie object as it happens, and the
                // change handlers compare those model values with the registered editors'
                // contents.
                root.SetBinding(TextEdit.EditValueProperty, new Binding() { Path = new PropertyPath(@"RowData.Row.Value.Serie." + field), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                return new DataTemplate() { VisualTree = root };
            }

            return null;
        }

        /// <summary>
        /// A checked toggle removes the filter and shows every row; unchecked or undetermined keeps
        /// only rows whose Show is true. SetViewModel calls this with null arguments, which it
        /// ignores.
        /// </summary>
        private void ShowAll_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            this.ListControl.FilterString = this.ShowAll.IsChecked == true ? null : @"[Show]='True'";
        }

        /// <summary>
        /// Validates the chosen action in two passes keyed by the editor's Tag. null means the
        /// editor has not been seen yet, false means the next call runs silently, and true marks
        /// the deferred call that may report an error. Rows without Show or Value, and configs with
        /// no registry entry, are skipped.
        /// </summary>
        private void ComboBox_Validate(object sender, ValidationEventArgs e)
        {
            if ((sender != null) && (sender is ComboBoxEdit))
            {
                ComboBoxEdit cb = (ComboBoxEdit)sender;

                if ((cb.DataContext != null) && (cb.DataContext is EditGridCellData))
                {
                    EditGridCellData cellData = (EditGridCellData)cb.DataContext;

                    if (cellData.RowData.Row != null && cellData.RowData.Row is TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)
                    {
                        var treeLine = (TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)cellData.RowData.Row;

                        if (treeLine.Show && treeLine.Value != null && treeLine.Value != null)
                        {
                            // Holds the shared lock and sets the Actions flag meanwhile. The empty
                            // catch swallows any exception inside, so the flag reset after it
                            // still runs.
                            lock (this._editorsLock)
                            {
                                this._editorsLock.Actions = true;

                                try
                                {
                                    if (this._actionEditors.ContainsKey(treeLine.Value))
                                    {
                                        // First time this cell editor is seen: mark it and
                                        // register it for the config, replacing the placeholder or
                                        // an earlier editor, so other rows' handlers can
                                        // re-validate it.
                                        if (cb.Tag == null)
                                        {
                                            cb.Tag = false;
                                            this._actionEditors[treeLine.Value] = cb;
                                        }

                                        // Deferred pass: reset Tag so the next user-driven
                                        // validation starts a new round, then show the view
                                        // model's message as a critical error if it rejects the
                                        // action.
                                        if ((bool)cb.Tag)
                                        {
                                            cb.Tag = false;

                                            string error;

                                            if (!this._viewmodel.ValidateSelectedCounterAction(treeLine.Value, (SeriesCommunicationWizardViewModel.SerieCommunicationAction)e.Value, out error))
                                            {
                                                e.SetError(error, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                                            }
                                        }
                                        else
                                        {
                                            // Silent pass: the view model still evaluates the new
                                            // action, but its message is discarded. A
                                            // Background-priority callback then sets Tag to true
                                            // and calls DoValidate, which re-enters this handler
                                            // in the reporting branch after work queued at higher
                                            // dispatcher priority has run.
                                            string temp;
                                            this._viewmodel.ValidateSelectedCounterAction(treeLine.Value, (SeriesCommunicationWizardViewModel.SerieCommunicationAction)e.Value, out temp);

                                            this.ListControl.Dispatcher.BeginInvoke((Action)(() =>
                                            {
                                                cb.Tag = true;
                                                cb.DoValidate();
                                            }), DispatcherPriority.Background);
                                        }
                                    }
                                }
                                catch { }

                                this._editorsLock.Actions = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after a registered action editor changes. It queues re-validation of the actions
        /// that compete for the same series and nature, then aligns this row's new series number,
        /// description and replace date cells with the model.
        /// </summary>
        private void ComboBox_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if ((sender != null) && (sender is ComboBoxEdit))
            {
                ComboBoxEdit cb = (ComboBoxEdit)sender;

                // Editors not yet seen by ComboBox_Validate are not registered, so their changes,
                // including those raised while the cell first binds, are ignored here.
                if (cb.Tag == null)
                    return;

                if ((cb.DataContext != null) && (cb.DataContext is EditGridCellData))
                {
                    EditGridCellData cellData = (EditGridCellData)cb.DataContext;

                    if (cellData.RowData.Row != null && cellData.RowData.Row is TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)
                    {
                        var treeLine = (TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)cellData.RowData.Row;

                        if (treeLine.Show && treeLine.Value != null && treeLine.Value != null)
                        {
                            lock (this._editorsLock)
                            {
                                try
                                {
                                    //action validate
                                    foreach (var item in this._actionEditors.Where(x => x.Key.Serie != treeLine.Value.Serie && x.Key.Serie.Serie == treeLine.Value.Serie.Serie && x.Key.Nature == treeLine.Value.Nature).Select(y => y.Value))
                                    {
                                        // Re-validates the action editors of configs that have the
                                        // same series number and nature but a different Serie
                                        // object, that is, the other counters in the same
                                        // conflict. Each editor is captured per iteration and
                                        // validated in its own queued callback.
                                        this.ListControl.Dispatcher.BeginInvoke((Action)(() => { item.DoValidate(); }), DispatcherPriority.Background);
                                    }

                                    // If the registered number editor already shows the model's
                                    // NewSerie, every number editor is re-validated and the
                                    // description is checked next. Otherwise the else branch
                                    // writes the model's number into this row's cell.
                                    if (this._newSerieEditors.ContainsKey(treeLine.Value))
                                    {
                                        if (treeLine.Value.Serie.NewSerie.Equals(this._newSerieEditors[treeLine.Value].EditValue))
                                        {
                                            //newserie validate
                                            foreach (var item in this._newSerieEditors.Values.ToList())
                                            {
                                                this.ListControl.Dispatcher.BeginInvoke((Action)(() => { item.DoValidate(); }), DispatcherPriority.Background);
                                            }

                                            //newseriedescription validate
                                            if (this._newSerieDescriptionEditors.ContainsKey(treeLine.Value))
                                            {
                                                // True when the model's description and the
                                                // registered editor's text disagree: one is empty
                                                // and the other is not, or both are filled with
                                                // different text. Null counts as empty on both
                                                // sides. On disagreement the cell is later rewritten
                                                // from the model; when they agree, all description
                                                // editors are re-validated instead.
                                                if ((!String.IsNullOrEmpty(treeLine.Value.Serie.NewSerieDescription) && (this._newSerieDescriptionEditors[treeLine.Value].EditValue == null || String.IsNullOrEmpty(this._newSerieDescriptionEditors[treeLine.Value].EditValue.ToString()))) ||
                                                    (String.IsNullOrEmpty(treeLine.Value.Serie.NewSerieDescription) && this._newSerieDescriptionEditors[treeLine.Value].EditValue != null && !String.IsNullOrEmpty(this._newSerieDescriptionEditors[treeLine.Value].EditValue.ToString())) ||
                                                    (!String.IsNullOrEmpty(treeLine.Value.Serie.NewSerieDescription) && this._newSerieDescriptionEditors[treeLine.Value].EditValue != null && !String.IsNullOrEmpty(this._newSerieDescriptionEditors[treeLine.Value].EditValue.ToString()) && !treeLine.Value.Serie.NewSerieDescription.Equals(this._newSerieDescriptionEditors[treeLine.Value].EditValue)))
                                                {
                                                    // Deferred to Background priority. The row handle
                                                    // comes from the row's index in the grid's items
                                                    // source, and the column is found by its FieldName.
                                                    this.ListControl.Dispatcher.BeginInvoke((Action)(() =>
                                                    {
                                                        this.ListControl.SetCellValue(
                                                            this.ListControl.GetRowHandleByListIndex(((IList)this.ListControl.ItemsSource).IndexOf(treeLine)),
                                                            this.ListControl.Columns.FirstOrDefault(x => x.FieldName == @"Value.Serie.NewSerieDescription"),
                                                            treeLine.Value.Serie.NewSerieDescription);
                                                    }), DispatcherPriority.Background);
                                                }
                                                else
                                                {
                                                    foreach (var item in this._newSerieDescriptionEditors.Values.ToList())
                                                    {
                                                        this.ListControl.Dispatcher.BeginInvoke((Action)(() => { item.DoValidate(); }), DispatcherPriority.Background);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //set CellValue in same cell silentely override new serie value (editvalue) and could cause not validate new serie.
                                            this.ListControl.SetCellValue(
                                                this.ListControl.GetRowHandleByListIndex(((IList)this.ListControl.ItemsSource).IndexOf(treeLine)),
                                                this.ListControl.Columns.FirstOrDefault(x => x.FieldName == @"Value.Serie.NewSerie"),
                                                treeLine.Value.Serie.NewSerie);
                                        }
                                    }

                                    //ReplaceDate is not affected by other columns or rows. Silent change editvalue is intentionally. Because it is not necessary to validate.
                                    this.ListControl.SetCellValue(
                                        this.ListControl.GetRowHandleByListIndex(((IList)this.ListControl.ItemsSource).IndexOf(treeLine)),
                                        this.ListControl.Columns.FirstOrDefault(x => x.FieldName == @"Value.Serie.ReplaceDate"),
                                        treeLine.Value.Serie.ReplaceDate);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same two-pass scheme as ComboBox_Validate, applied to the new series number. The value
        /// is read as an int, and an empty or non-numeric cell is passed as 0.
        /// </summary>
        private void NewSerie_Validate(object sender, ValidationEventArgs e)
        {
            // Sets the NewSeries flag while validating. As in the action handler, the first call
            // for an editor registers it in _newSerieEditors, and any exception is swallowed
            // before the flag is cleared.
            if ((sender != null) && (sender is TextEdit))
            {
                TextEdit te = (TextEdit)sender;

                if ((te.DataContext != null) && (te.DataContext is EditGridCellData))
                {
                    EditGridCellData cellData = (EditGridCellData)te.DataContext;

                    if (cellData.RowData.Row != null && cellData.RowData.Row is TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)
                    {
                        var treeLine = (TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)cellData.RowData.Row;

                        if (treeLine.Show && treeLine.Value != null && treeLine.Value != null)
                        {
                            lock (this._editorsLock)
                            {
                                this._editorsLock.NewSeries = true;

                                try
                                {
                                    if (this._newSerieEditors.ContainsKey(treeLine.Value))
                                    {
                                        if (te.Tag == null)
                                        {
                                            te.Tag = false;
                                            this._newSerieEditors[treeLine.Value] = te;
                                        }

                                        int newSerie;
                                        // The value is parsed before the branch, so both passes
                                        // send the view model the same number.
                                        int.TryParse(Convert.ToString(e.Value), out newSerie);

                                        if ((bool)te.Tag)
                                        {
                                            te.Tag = false;

                                            string error;

                                            if (!this._viewmodel.ValidateSelectedCounterNewSerie(treeLine.Value, newSerie, out error))
                                            {
                                                e.SetError(error, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                                            }
                                        }
                                        else
                                        {
                                            string temp;
                                            // The silent pass discards the message; the queued
                                            // DoValidate call with Tag set to true reports it.
                                            this._viewmodel.ValidateSelectedCounterNewSerie(treeLine.Value, newSerie, out temp);

                                            this.ListControl.Dispatcher.BeginInvoke((Action)(() =>
                                            {
                                                te.Tag = true;
                                                te.DoValidate();
                                            }), DispatcherPriority.Background);
                                        }
                                    }
                                }
                                catch { }

                                this._editorsLock.NewSeries = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after a number change in a registered editor. It queues re-validation of the number
        /// editors of every config whose Serie is a different object, then checks the description
        /// as ComboBox_EditValueChanged does.
        /// </summary>
        private void NewSerie_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if ((sender != null) && (sender is TextEdit))
            {
                TextEdit te = (TextEdit)sender;

                if (te.Tag == null)
                    return;

                if ((te.DataContext != null) && (te.DataContext is EditGridCellData))
                {
                    EditGridCellData cellData = (EditGridCellData)te.DataContext;

                    if (cellData.RowData.Row != null && cellData.RowData.Row is TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)
                    {
                        var treeLine = (TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)cellData.RowData.Row;

                        if (treeLine.Show && treeLine.Value != null && treeLine.Value != null)
                        {
                            lock (this._editorsLock)
                            {
                                try
                                {
                                    //new serie validate
                                    foreach (var item in this._newSerieEditors.Where(x => !(x.Key.Serie == treeLine.Value.Serie)).Select(y => y.Value))
                                    {
                                        // The filter compares Serie objects with == and skips
                                        // those equal to this row's Serie, which includes this row
                                        // itself.
                                        this.ListControl.Dispatcher.BeginInvoke((Action)(() => { item.DoValidate(); }), DispatcherPriority.Background);
                                    }

                                    if (this._newSerieDescriptionEditors.ContainsKey(treeLine.Value))
                                    {
                                        // Same disagreement test as in ComboBox_EditValueChanged.
                                        // A difference in emptiness, or two different non-empty
                                        // texts, triggers a deferred rewrite of the description
                                        // cell from the model.
                                        if ((!String.IsNullOrEmpty(treeLine.Value.Serie.NewSerieDescription) && (this._newSerieDescriptionEditors[treeLine.Value].EditValue == null || String.IsNullOrEmpty(this._newSerieDescriptionEditors[treeLine.Value].EditValue.ToString()))) ||
                                            (String.IsNullOrEmpty(treeLine.Value.Serie.NewSerieDescription) && this._newSerieDescriptionEditors[treeLine.Value].EditValue != null && !String.IsNullOrEmpty(this._newSerieDescriptionEditors[treeLine.Value].EditValue.ToString())) ||
                                            (!String.IsNullOrEmpty(treeLine.Value.Serie.NewSerieDescription) && this._newSerieDescriptionEditors[treeLine.Value].EditValue != null && !String.IsNullOrEmpty(this._newSerieDescriptionEditors[treeLine.Value].EditValue.ToString()) && !treeLine.Value.Serie.NewSerieDescription.Equals(this._newSerieDescriptionEditors[treeLine.Value].EditValue)))
                                        {
                                            this.ListControl.Dispatcher.BeginInvoke((Action)(() =>
                                            {
                                                this.ListControl.SetCellValue(
                                                    this.ListControl.GetRowHandleByListIndex(((IList)this.ListControl.ItemsSource).IndexOf(treeLine)),
                                                    this.ListControl.Columns.FirstOrDefault(x => x.FieldName == @"Value.Serie.NewSerieDescription"),
                                                    treeLine.Value.Serie.NewSerieDescription);
                                            }), DispatcherPriority.Background);
                                        }
                                        else
                                        {
                                            // When model and editor agree, every description
                                            // editor, this row's included, is re-validated.
                                            foreach (var item in this._newSerieDescriptionEditors.Values.ToList())
                                            {
                                                this.ListControl.Dispatcher.BeginInvoke((Action)(() => { item.DoValidate(); }), DispatcherPriority.Background);
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-pass validation of the new series description using the same Tag scheme as the
        /// action and number handlers. Here the view model's verdict has three values rather than
        /// two.
        /// </summary>
        private void NewSerieDescription_Validate(object sender, ValidationEventArgs e)
        {
            if ((sender != null) && (sender is TextEdit))
            {
                TextEdit te = (TextEdit)sender;

                if ((te.DataContext != null) && (te.DataContext is EditGridCellData))
                {
                    EditGridCellData cellData = (EditGridCellData)te.DataContext;

                    if (cellData.RowData.Row != null && cellData.RowData.Row is TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)
                    {
                        var treeLine = (TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)cellData.RowData.Row;

                        if (treeLine.Show && treeLine.Value != null && treeLine.Value != null)
                        {
                            lock (this._editorsLock)
                            {
                                // Sets the NewSeriesDescription flag while validating; the
                                // swallowing catch lets the reset after it run.
                                this._editorsLock.NewSeriesDescription = true;

                                try
                                {
                                    if (this._newSerieDescriptionEditors.ContainsKey(treeLine.Value))
                                    {
                                        // First sighting of this editor: mark it and register it
                                        // in place of the placeholder or an earlier editor.
                                        if (te.Tag == null)
                                        {
                                            te.Tag = false;
                                            this._newSerieDescriptionEditors[treeLine.Value] = te;
                                        }

                                        if ((bool)te.Tag)
                                        {
                                            te.Tag = false;

                                            string error;
                                            // e.Value as string gives null for a value that is not
                                            // a string, and the view model receives that null
                                            // unchanged.
                                            var result = this._viewmodel.ValidateSelectedCounterNewSerieDescription(treeLine.Value, e.Value as string, out error);

                                            // false becomes a critical error and null becomes a
                                            // warning, both carrying the view model's message;
                                            // true leaves the editor without an error.
                                            if (result == false)
                                            {
                                                e.SetError(error, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                                            }
                                            else if (result == null)
                                            {
                                                e.SetError(error, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Warning);
                                            }
                                        }
                                        else
                                        {
                                            // Silent pass: the verdict is discarded, and the
                                            // queued DoValidate call reports it with Tag set to
                                            // true.
                                            string temp; this._viewmodel.ValidateSelectedCounterNewSerieDescription(treeLine.Value, e.Value as string, out temp);

                                            this.ListControl.Dispatcher.BeginInvoke((Action)(() =>
                                            {
                                                te.Tag = true;
                                                te.DoValidate();
                                            }), DispatcherPriority.Background);
                                        }
                                    }
                                }
                                catch { }

                                this._editorsLock.NewSeriesDescription = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after a description change in a registered editor. It queues re-validation of the
        /// description editors of every config whose Serie differs from this row's, so they are
        /// rechecked against the new text; this row's own editor is not re-validated here.
        /// </summary>
        private void NewSerieDescription_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if ((sender != null) && (sender is TextEdit))
            {
                TextEdit te = (TextEdit)sender;

                if (te.Tag == null)
                    return;

                if ((te.DataContext != null) && (te.DataContext is EditGridCellData))
                {
                    EditGridCellData cellData = (EditGridCellData)te.DataContext;

                    if (cellData.RowData.Row != null && cellData.RowData.Row is TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)
                    {
                        var treeLine = (TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)cellData.RowData.Row;

                        if (treeLine.Show && treeLine.Value != null && treeLine.Value != null)
                        {
                            lock (this._editorsLock)
                            {
                                try
                                {
                                    // Each matching editor is captured per iteration and validated
                                    // in its own Background-priority callback.
                                    foreach (var item in this._newSerieDescriptionEditors.Where(x => !(x.Key.Serie == treeLine.Value.Serie)).Select(y => y.Value))
                                    {
                                        this.ListControl.Dispatcher.BeginInvoke((Action)(() => { item.DoValidate(); }), DispatcherPriority.Background);
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
        }
    }
}
