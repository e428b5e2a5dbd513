/*
 * Runs a four-step wizard in which the user picks document series to communicate or replace,
 * corrects their counters and then communicates them. The factory takes an optional view model
 * from its parameters and hands it to the manager, whose constructor builds the bar items and
 * slide objects and then shows the dialog. The manager keeps four flags shared by its handlers:
 * processing and processed lock navigation and closing, startup makes slides skip ahead to a saved
 * position, and a one-shot flag makes SlideLoaded skip its setup after a backward move.
 * Communication runs through view model callbacks that update the last slide line by line and
 * clear the processing flag when done. A separate wizard object type builds a slide keyed by its
 * bar item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Xml.Linq;
using System.Windows.Data;
using DevExpress.Xpf.NavBar;

using RalnoRa.Framework;
using RalnoRa.ViewModel;
using RalnoRa.Utils;
using RalnoRa.GC.Utils;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;

namespace RalnoRa.GC.Views.Wizard
{
    public class SeriesCommunicationWizardFactory : RalnoRa.Framework.WizardFactory
    {
        /// <summary>
        /// Only a SeriesCommunicationWizardViewModel in the first parameter is used; anything else
        /// leaves the view model null, so the manager creates a new one. The results are read after
        /// the manager constructor has returned, and that constructor ends with ShowDialog.
        /// </summary>
        public override void ShowManager(out List<object> results, object[] param)
        {
            SeriesCommunicationWizardViewModel viewmodel = null;

            if (param != null
                && param.Count() > 0
                && param[0] is SeriesCommunicationWizardViewModel)
            {
                viewmodel = (SeriesCommunicationWizardViewModel)param[0];
            }

            results = (new SeriesCommunicationWizardManager(viewmodel)).GetResults();
        }
    }

    public class SeriesCommunicationWizardManager : WizardManager
    {
        #region Variables

        /// <summary>
        /// True from the moment ComunicateCounters is started until ComunicationEnded runs. While
        /// it is set, navigation requests are ignored and finishing or closing is refused.
        /// </summary>
        private bool _isProcessing = false;
        /// <summary>
        /// Set only when communication ends without being cancelled. After that, previous and next
        /// requests return at once, so the finished run cannot be navigated or restarted.
        /// </summary>
        private bool _isProcessed = false;
        /// <summary>
        /// True while the wizard restores a saved position. Each slide whose index is below the
        /// view model's Slide value moves on by itself. The flag is cleared by the first slide that
        /// stops, and always on the last slide.
        /// </summary>
        private bool _startup = true;
        /// <summary>
        /// Set just before a backward move so that the next SlideLoaded returns without running its
        /// per-slide setup or auto-advance. SlideLoaded clears it again.
        /// </summary>
        private bool _dontLoadBackwards = false;

        private SeriesCommunicationWizardViewModel _viewmodel;
        private TasksProcessLog _log;

        #endregion

        #region Constructor

        public SeriesCommunicationWizardManager(SeriesCommunicationWizardViewModel viewmodel = null) : base()
        {
            // A null argument is replaced by a fresh view model, so every later call can assume
            // _viewmodel is set.
            this._viewmodel = viewmodel == null ? new SeriesCommunicationWizardViewModel() : viewmodel;

            // When a saved configuration exists, the user is asked whether to keep it. Any answer
            // other than Yes discards it through CleanConfig before the slides are built.
            if (this._viewmodel.HasConfig)
            {
                if (MessageDispatcher.Show(this._viewmodel.ConfigExists, this._viewmodel.WizardTitle, MessageButton.YesNo) != MessageResult.Yes)
                {
                    this._viewmodel.CleanConfig();
                }
            }

            // These KeyId strings are matched literally in the switch statements below, including
            // the spelling "comunicate_counters". Renaming one means changing every case that uses
            // it.
            BarItems.Add(new WizardBarItem("intro", _viewmodel.WizardBar1Title));

            BarItems.Add(new WizardBarItem("select_series", _viewmodel.WizardBar2Title));

            BarItems.Add(new WizardBarItem("correct_counters", _viewmodel.WizardBar3Title));

            BarItems.Add(new WizardBarItem("comunicate_counters", _viewmodel.WizardBar4Title));

            // iBarItem pairs each wizard object with the bar item at the same position, so
            // ObjectsList must be filled in the same order as BarItems.
            int iBarItem = 0;

            // Introdução
            ObjectsList.Add(new IntroWizardObject(BarItems[iBarItem++], _viewmodel.WizardSlide1Title, _viewmodel.WizardSlide1Message));

            // Series
            ObjectsList.Add(new ObjectsChooserWizardObject<SeriesCommunicationWizardViewModel.SerieCommunicationConfig>(BarItems[iBarItem++])
            {
                Caption = _viewmodel.WizardSlide2Title,
                ShowDescription = true,
                Description = "Seleccione as séries que pretende comunicar/substituir.\nAo seleccionar a opção 'substituir', é criada uma nova série que irá substituir a antiga na data que escolher.",
                Values = _viewmodel.SeriesToSelect,
                ColumnsToShow = new Dictionary<string, int>
                {
                    { string.Empty, 0 },
                    { "Serie", 30 },
                    { "SerieDescription", 60 }
                },
                ColumnsToAdd = new List<GridColumn>()
                {
                    new GridColumn() { FieldName = "Action", Header = _viewmodel.WizardColumnAction, Width = 40, CellTemplate = GetSerieColumn("Action") },
                    new GridColumn() { FieldName = "NewSerie", Header = _viewmodel.WizardColumnNewSerie, Width = 30, CellTemplate = GetSerieColumn("NewSerie"), ReadOnly = false },
                    new GridColumn() { FieldName = "NewSerieDescription", Header = _viewmodel.WizardColumnNewSerieDescription, Width = 60, CellTemplate = GetSerieColumn("NewSerieDescription"), ReadOnly = false },
                    new GridColumn() { FieldName = "ReplaceDate", Header = _viewmodel.WizardColumnReplaceDate, Width = 50, CellTemplate = GetSerieColumn("ReplaceDate"), ReadOnly = false }
                }
            });

            // Validações
            ObjectsList.Add(new DocSeriesCommunicationValidationWizardObject(BarItems[iBarItem++]));

            // Processar
            ObjectsList.Add(new DocSeriesCommunicationATWizardObject(BarItems[iBarItem++]));

            // Called last so that every bar item and wizard object exists before the wizard is
            // shown.
            ShowDialog(_viewmodel.WizardTitle, 740, 400, true, true, true);
        }

        #endregion

        #region Wizard EventHandlers

        /// <summary>
        /// Back navigation is blocked during and after processing. The current slide's state is
        /// saved or dropped before the base handler moves back.
        /// </summary>
        public override void BarItemRequestPreviousSlide(int index)
        {
            if (_isProcessing || _isProcessed)
            {
                return;
            }

            // The slide reached by going back was already set up, so its SlideLoaded logic,
            // including auto-advance, must not run again.
            _dontLoadBackwards = true;

            switch (this.Slide.KeyId)
            {
                // The selection is saved with false, which appears to bypass validation: going
                // back keeps the user's choices even when they are incomplete, and the result of
                // the call is ignored.
                case "select_series":
                    object oResult = this.Slide.Result;

                    if (oResult != null && oResult is List<SeriesCommunicationWizardViewModel.SerieCommunicationConfig>)
                    {
                        this._viewmodel.SaveSelectedSeries((List<SeriesCommunicationWizardViewModel.SerieCommunicationConfig>)oResult, false);
                    }
                    break;

                // Both counter slides depend on the series chosen earlier, so the current one is
                // taken out of SlidesList instead of being kept when the user moves back.
                case "correct_counters":
                case "comunicate_counters":
                    this.SlidesList.Remove(this.Slide);
                    break;
            }

            // Allow the default event handler to work
            base.BarItemRequestPreviousSlide(index);
        }

        /// <summary>
        /// Each slide gets its own gate before the base handler is allowed to advance. Returning
        /// early keeps the user on the current slide.
        /// </summary>
        public override void BarItemRequestNextSlide(int index)
        {
            if (_isProcessing || _isProcessed)
            {
                return;
            }

            object oResult;
            switch (this.Slide.KeyId)
            {
                case "select_series":
                    oResult = this.Slide.Result;

                    if (oResult != null && oResult is List<SeriesCommunicationWizardViewModel.SerieCommunicationConfig>)
                    {
                        // Saving with true returns a three-way result. False means invalid, and
                        // the user stays with an error message. Null means there are warnings, and
                        // the user continues only on Yes. True continues.
                        bool? bResult = this._viewmodel.SaveSelectedSeries((List<SeriesCommunicationWizardViewModel.SerieCommunicationConfig>)oResult, true);

                        if ((bool?)bResult == false)
                        {
                            MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(44645), RalnoRa.Utils.Localization.Language.Translate(33461));
                            return;
                        }

                        if (!bResult.HasValue
                            && MessageDispatcher.Show(this._viewmodel.Warnings, RalnoRa.Utils.Localization.Language.Translate(33461), MessageButton.YesNo) != MessageResult.Yes)
                        {
                            return;
                        }

                        // When VerifySerieColisions returns false, the counter list is emptied.
                        // The index is raised by one and NextSlide is called directly, so the base
                        // handler is bypassed for this move.
                        if (!this._viewmodel.VerifySerieColisions())
                        {
                            this._viewmodel.SetCountersList(new List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>());
                            index++;
                            base.NextSlide(index, false, true, true, null);
                            return;
                        }
                    }
                    else
                    {
                        // Without a series list in the result there is nothing to save, so the
                        // request is ignored.
                        return;
                    }
                    break;

                case "correct_counters":
                    // During a resume, the first request on this slide is swallowed when the slide
                    // cannot yet advance. This ends the startup chain here and leaves the user to
                    // fix the counters. Later requests reach the base handler.
                    if (_startup && !this.Slide.CanNavigateNextSlide())
                    {
                        _startup = false;
                        return;
                    }
                    break;

                case "comunicate_counters":
                    oResult = this.Slide.Result;

                    // The process button is the last slide's Next. The processing flag is raised
                    // before ComunicateCounters starts, so repeated clicks return at the top of
                    // this method. The log name is built from the current local time with "/", ":"
                    // and spaces replaced by "-". UpdateLineValidation reports each line and
                    // ComunicationEnded closes the run.
                    if (oResult != null && oResult is List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)
                    {
                        this._isProcessing = true;
                        this._log = new TasksProcessLog("SeriesCommunication-" + DateTime.Now.ToString().Replace("/", "-").Replace(":", "-").Replace(" ", "-"));
                        this._viewmodel.ComunicateCounters((List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)oResult, UpdateLineValidation, ComunicationEnded);
                    }

                    // Don't allow the default event handler to work
                    return;
            }

            // Allow the default event handler to work
            base.BarItemRequestNextSlide(index);
        }

        #endregion

        #region SlideEventHandlers

        /// <summary>
        /// Sets up each slide when it is shown, and during startup advances past slides that the
        /// saved position has already covered.
        /// </summary>
        public override void SlideLoaded()
        {
            // A one-shot skip consumed here: after a backward move no setup or auto-advance runs
            // for the slide shown.
            if (this._dontLoadBackwards)
            {
                this._dontLoadBackwards = false;
                return;
            }

            switch (this.Slide.KeyId)
            {
                case "intro":
                    // The intro has index 0, so any saved Slide above 0 moves past it. For
                    // example, with Slide = 2, intro and select_series both advance and
                    // correct_counters is where the check stops.
                    if (this._startup && this._viewmodel.Slide > 0)
                    {
                        GotoNextSlide();
                    }
                    else
                    {
                        _startup = false;
                    }
                    return;

                case "select_series":
                    if (this.Slide is ObjectsChooserWizardSlide)
                    {
                        // The chooser's Objects are handed to LoadSelectedSeries so that the view
                        // model can fill the grid rows, including any saved selection, before the
                        // user sees them.
                        IWizardObject wo = getWizardObject("select_series");
                        if (wo != null && wo is ObjectsChooserWizardObject<SeriesCommunicationWizardViewModel.SerieCommunicationConfig>)
                        {
                            this._viewmodel.LoadSelectedSeries(((ObjectsChooserWizardObject<SeriesCommunicationWizardViewModel.SerieCommunicationConfig>)wo).Objects);
                        }
                    }

                    if (this._startup && this._viewmodel.Slide > 1)
                    {
                        GotoNextSlide();
                    }
                    else
                    {
                        _startup = false;
                    }
                    return;

                case "correct_counters":
                    // The validation slide gets the shared view model each time it loads, so it
                    // works on the series saved on the previous step.
                    if (this.Slide is DocSeriesCommunicationValidationWizardSlide)
                    {
                        ((DocSeriesCommunicationValidationWizardSlide)this.Slide).SetViewModel(this._viewmodel);
                    }

                    if (this._startup && this._viewmodel.Slide > 2)
                    {
                        GotoNextSlide();
                    }
                    else
                    {
                        _startup = false;
                    }
                    return;

                case "comunicate_counters":
                    // The last slide always ends startup, whatever the saved Slide value.
                    _startup = false;

                    if (this.Slide is DocSeriesCommunicationATWizardSlide)
                    {
                        // Next is relabelled with the view model's process text and made visible.
                        // Clicking it reaches the comunicate_counters case of
                        // BarItemRequestNextSlide. The slide then receives the counters
                        // dictionary, built with true, and the Proccessed value.
                        ButtonNext.Content = _viewmodel.Proccess;
                        ButtonNext.Visibility = Visibility.Visible;
                        ((DocSeriesCommunicationATWizardSlide)this.Slide).SetListCountersToCommunicate(_viewmodel.GetCountersToComunicateDictionary(true), _viewmodel.Proccessed);
                    }
                    return;
            }
        }

        /// <summary>
        /// Finishing is refused while a communication is running, so the wizard cannot close under
        /// the running callbacks.
        /// </summary>
        public override bool OnWizarFinish()
        {
            if (_isProcessing)
            {
                return false;
            }

            // Allow the default event handler to work
            return base.OnWizarFinish();
        }

        /// <summary>
        /// Closing is refused while processing. Otherwise a selection in progress is saved without
        /// validation, then the view model is closed and true allows the window to close.
        /// </summary>
        public override bool OnClose(bool cancelButton = false)
        {
            if (_isProcessing)
            {
                return false;
            }

            switch (this.Slide.KeyId)
            {
                case "intro":
                    break;

                case "select_series":
                    object oResult = this.Slide.Result;

                    if (oResult != null && oResult is List<SeriesCommunicationWizardViewModel.SerieCommunicationConfig>)
                    {
                        this._viewmodel.SaveSelectedSeries((List<SeriesCommunicationWizardViewModel.SerieCommunicationConfig>)oResult, false);
                    }
                    break;

                case "correct_counters":
                    break;

                case "comunicate_counters":
                    break;
            }

            this._viewmodel.Close();

            return true;
        }

        #endregion

        #region Private

        /// <summary>
        /// Builds a cell template for one grid column by field name. Each case creates its editor
        /// and its enabled rule, and the shared block at the end adds validation settings and the
        /// two-way value binding. Unknown names return null.
        /// </summary>
        private DataTemplate GetSerieColumn(string field)
        {
            FrameworkElementFactory cellFactory = null;

            EnumTypeConverter converter;
            Dictionary<object, string> lookUpItems;
            switch (field)
            {
                case "Action":
                    cellFactory = new FrameworkElementFactory(typeof(ComboBoxEdit));

                    // The lookup lists every SerieCommunicationAction except the value 0, keyed by
                    // the enum value and shown by its display name. A value that throws while
                    // being added is skipped silently by the empty catch.
                    converter = new EnumTypeConverter(typeof(SeriesCommunicationWizardViewModel.SerieCommunicationAction));
                    lookUpItems = new Dictionary<object, string>();
                    foreach (object val in Enum.GetValues(typeof(SeriesCommunicationWizardViewModel.SerieCommunicationAction)))
                    {
                        try
                        {
                            if ((int)val != 0)
                            {
                                lookUpItems.Add(Convert.ChangeType(Enum.Parse(typeof(SeriesCommunicationWizardViewModel.SerieCommunicationAction), val.ToString()), typeof(SeriesCommunicationWizardViewModel.SerieCommunicationAction)), new EnumMapper(val, converter.GetDisplayName(val)).Description);
                            }
                        }
                        catch { }
                    }

                    // ValueMember "Key" and DisplayMember "Value" map onto the KeyValuePair
                    // entries of the dictionary. The editor stores the enum and shows the name.
                    cellFactory.SetValue(LookUpEditBase.ItemsSourceProperty, lookUpItems);
                    cellFactory.SetValue(LookUpEditBase.ValueMemberProperty, "Key");
                    cellFactory.SetValue(LookUpEditBase.DisplayMemberProperty, "Value");
                    cellFactory.SetValue(ButtonEdit.IsTextEditableProperty, false);

                    // The action can only be chosen for rows whose check box is ticked.
                    cellFactory.SetBinding(TextEdit.IsEnabledProperty, new Binding("RowData.Row.IsChecked") { Mode = BindingMode.OneWay });

                    // When the action changes, a checked row's config is passed to
                    // ValidateSelectedSerieAction, whose reason is not shown. The three dependent
                    // columns then get freshly built templates, so their cells are rebuilt after
                    // the change.
                    cellFactory.AddHandler(ComboBoxEdit.EditValueChangedEvent, new DevExpress.Xpf.Editors.EditValueChangedEventHandler((sender, e) =>
                    {
                        if (sender != null && sender is ComboBoxEdit)
                        {
                            ComboBoxEdit cbe = (ComboBoxEdit)sender;
                            if (cbe.DataContext != null && cbe.DataContext is EditGridCellData)
                            {
                                EditGridCellData cellData = (EditGridCellData)cbe.DataContext;
                                if (e.NewValue != null && e.NewValue is SeriesCommunicationWizardViewModel.SerieCommunicationAction)
                                {
                                    if (cellData.RowData.Row != null
                                        && cellData.RowData.Row is Entities.Checkable)
                                    {
                                        Entities.Checkable item = (Entities.Checkable)cellData.RowData.Row;
                                        if (item.IsChecked && item.Object != null && item.Object is SeriesCommunicationWizardViewModel.SerieCommunicationConfig)
                                        {
                                            string invalidReason;
                                            this._viewmodel.ValidateSelectedSerieAction((SeriesCommunicationWizardViewModel.SerieCommunicationConfig)item.Object, (SeriesCommunicationWizardViewModel.SerieCommunicationAction)e.NewValue, out invalidReason);
                                        }
                                    }
                                }
                                if (cellData.RowData.View.DataControl is GridControl)
                                {
                                    var columns = ((GridControl)cellData.RowData.View.DataControl).Columns;
                                    GridColumn column = columns.FirstOrDefault(x => x.FieldName.Equals("NewSerie"));
                                    if (column != null)
                                    {
                                        column.CellTemplate = GetSerieColumn("NewSerie");
                                    }
                                    column = columns.FirstOrDefault(x => x.FieldName.Equals("NewSerieDescription"));
                                    if (column != null)
                                    {
                                        column.CellTemplate = GetSerieColumn("NewSerieDescription");
                                    }
                                    column = columns.FirstOrDefault(x => x.FieldName.Equals("ReplaceDate"));
                                    if (column != null)
                                    {
                                        column.CellTemplate = GetSerieColumn("ReplaceDate");
                                    }
                                }
                            }
                        }
                    }));
                    break;

                case "NewSerie":
                    cellFactory = new FrameworkElementFactory(typeof(TextEdit));

                    // The mask accepts digits that do not start with 0. For example, "12" and
                    // "105" pass, while "0" and "07" cannot be typed.
                    cellFactory.SetValue(TextEdit.MaskProperty, "[1-9]+\\d*");
                    cellFactory.SetValue(TextEdit.MaskTypeProperty, MaskType.RegEx);
                    cellFactory.SetValue(TextEdit.MaskUseAsDisplayFormatProperty, true);

                    // The cell is enabled only when both inputs hold: the row is checked, and the
                    // row's Action matches Replace through MatchValueToParameterConveter. The two
                    // are combined by MultiBoolAndConverter.
                    var multiIsEnabled = new MultiBinding { Converter = new MultiBoolAndConverter(), Mode = BindingMode.OneWay };
                    multiIsEnabled.Bindings.Add(new Binding("RowData.Row.IsChecked") { Mode = BindingMode.OneWay });
                    multiIsEnabled.Bindings.Add(new Binding("RowData.Row.Object.Action") { Converter = new RalnoRa.UI.Utils.MatchValueToParameterConveter(), ConverterParameter = SeriesCommunicationWizardViewModel.SerieCommunicationAction.Replace, Mode = BindingMode.OneWay });
                    cellFactory.SetBinding(TextEdit.IsEnabledProperty, multiIsEnabled);

                    cellFactory.AddHandler(TextEdit.ValidateEvent, new DevExpress.Xpf.Editors.Validation.ValidateEventHandler((sender, e) =>
                    {
                        if (sender != null && sender is TextEdit)
                        {
                            TextEdit te = (TextEdit)sender;
                            if (te.DataContext != null && te.DataContext is EditGridCellData)
                            {
                                EditGridCellData cellData = (EditGridCellData)te.DataContext;
                                if (cellData.RowData.Row != null && cellData.RowData.Row is Entities.Checkable)
                                {
                                    Entities.Checkable item = (Entities.Checkable)cellData.RowData.Row;
                                    if (item.IsChecked && item.Object != null && item.Object is SeriesCommunicationWizardViewModel.SerieCommunicationConfig)
                                    {
                                        SeriesCommunicationWizardViewModel.SerieCommunicationConfig config = (SeriesCommunicationWizardViewModel.SerieCommunicationConfig)item.Object;
                                        int newSerie = 0;
                                        string invalidReason;
                                        // An empty or non-numeric value becomes 0, so the view
                                        // model's validator decides what an absent number means.
                                        // For example, null gives newSerie = 0.
                                        if (e.Value == null
                                            || !int.TryParse(e.Value.ToString(), out newSerie))
                                        {
                                            newSerie = 0;
                                        }
                                        // A failed check marks the cell invalid and shows the
                                        // reason. AllowLeaveEditor, set further down, still lets
                                        // the user leave the cell.
                                        if (!this._viewmodel.ValidateSelectedSerieNewSerie(config, newSerie, out invalidReason))
                                        {
                                            e.IsValid = false;
                                            e.ErrorContent = invalidReason;
                                        }
                                    }
                                }
                            }
                        }
                    }));
                    break;

                case "NewSerieDescription":
                    cellFactory = new FrameworkElementFactory(typeof(TextEdit));

                    var multiIsEnabledNSD = new MultiBinding { Converter = new MultiBoolAndConverter(), Mode = BindingMode.OneWay };
                    multiIsEnabledNSD.Bindings.Add(new Binding("RowData.Row.IsChecked") { Mode = BindingMode.OneWay });
                    multiIsEnabledNSD.Bindings.Add(new Binding("RowData.Row.Object.Action") { Converter = new RalnoRa.UI.Utils.MatchValueToParameterConveter(), ConverterParameter = SeriesCommunicationWizardViewModel.SerieCommunicationAction.Replace, Mode = BindingMode.OneWay });
                    cellFactory.SetBinding(TextEdit.IsEnabledProperty, multiIsEnabledNSD);

                    cellFactory.AddHandler(TextEdit.ValidateEvent, new DevExpress.Xpf.Editors.Validation.ValidateEventHandler((sender, e) =>
                    {
                        if (sender != null && sender is TextEdit)
                        {
                            TextEdit te = (TextEdit)sender;
                            if (te.DataContext != null && te.DataContext is EditGridCellData)
                            {
                                EditGridCellData cellData = (EditGridCellData)te.DataContext;
                                if (cellData.RowData.Row != null && cellData.RowData.Row is Entities.Checkable)
                                {
                                    Entities.Checkable item = (Entities.Checkable)cellData.RowData.Row;
                                    if (item.IsChecked && item.Object != null && item.Object is SeriesCommunicationWizardViewModel.SerieCommunicationConfig)
                                    {
                                        bool? valid;
                                        string invalidReason;
                                        valid = this._viewmodel.ValidateSelectedSerieNewSerieDescription((SeriesCommunicationWizardViewModel.SerieCommunicationConfig)item.Object, e.Value == null ? null : e.Value.ToString(), out invalidReason);
                                        // The description check is three-way. Null raises a
                                        // warning, false raises a critical error, and true leaves
                                        // the cell without an error.
                                        if (!valid.HasValue)
                                        {
                                            e.SetError(invalidReason, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Warning);
                                        }
                                        else if ((bool?)valid == false)
                                        {
                                            e.SetError(invalidReason, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                                        }
                                    }
                                }
                            }
                        }
                    }));
                    break;

                case "ReplaceDate":
                    cellFactory = new FrameworkElementFactory(typeof(DateEdit));

                    // The earliest date that can be picked is today, taken when the template is
                    // built, so every rebuild after an action change refreshes it.
                    cellFactory.SetValue(DateEdit.MinValueProperty, (new RalnoRa.Framework.Date(DateTime.Today)).DateTimeValue);

                    var multiIsEnabledRD = new MultiBinding { Converter = new MultiBoolAndConverter(), Mode = BindingMode.OneWay };
                    multiIsEnabledRD.Bindings.Add(new Binding("RowData.Row.IsChecked") { Mode = BindingMode.OneWay });
                    multiIsEnabledRD.Bindings.Add(new Binding("RowData.Row.Object.Action") { Converter = new RalnoRa.UI.Utils.MatchValueToParameterConveter(), ConverterParameter = SeriesCommunicationWizardViewModel.SerieCommunicationAction.Replace, Mode = BindingMode.OneWay });
                    cellFactory.SetBinding(TextEdit.IsEnabledProperty, multiIsEnabledRD);
                    break;
            }

            // These settings apply to every editor built above. Validation runs on each keystroke
            // and on Enter, and an invalid value does not trap focus in the cell.
            if (cellFactory != null)
            {
                cellFactory.SetValue(TextEdit.ValidateOnTextInputProperty, true);
                cellFactory.SetValue(TextEdit.ValidateOnEnterKeyPressedProperty, true);
                cellFactory.SetValue(TextEdit.InvalidValueBehaviorProperty, DevExpress.Xpf.Editors.Validation.InvalidValueBehavior.AllowLeaveEditor);
                cellFactory.SetValue(TextEdit.ShowBorderProperty, false);

                // The value binds two-way to the property of the row's Object with the same name
                // as the field. The field strings must match SerieCommunicationConfig property
                // names, and each edit is written back at once.
                cellFactory.SetBinding(TextEdit.EditValueProperty, new Binding("RowData.Row.Object." + field) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                return new DataTemplate() { VisualTree = cellFactory };
            }
            return null;
        }

        /// <summary>
        /// Progress for a line is forwarded only while the communication slide is current.
        /// Otherwise the update is dropped.
        /// </summary>
        private void UpdateLineValidation(SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig line, int proccess, string validation)
        {
            if (this.Slide is DocSeriesCommunicationATWizardSlide)
            {
                ((DocSeriesCommunicationATWizardSlide)this.Slide).ValidateLine(line, proccess, validation);
            }
        }

        /// <summary>
        /// Called when communication stops. A run that was not cancelled shows the end message,
        /// with errors or without, and sets _isProcessed, which locks navigation. A cancelled run
        /// only clears the processing flag, so navigation is possible again.
        /// </summary>
        private void ComunicationEnded(bool canceled)
        {
            if (!canceled)
            {
                if (this._viewmodel.ComunicatedWithErrors)
                {
                    MessageDispatcher.Show(this._viewmodel.ProccessEndedErrors, this._viewmodel.Proccess);
                }
                else
                {
                    MessageDispatcher.Show(this._viewmodel.ProccessEnded, this._viewmodel.Proccess);
                }

                this._isProcessed = true;
            }
            this._isProcessing = false;
        }

        #endregion
    }

    // Atualizar PRocessos AO
    public class UpdateAOProcessWizardObject : IWizardObject
    {
        #region Constructor

        /// <summary>
        /// Stores the bar item. KeyId and the slide it creates are derived from that bar item.
        /// </summary>
        public UpdateAOProcessWizardObject(WizardBarItem barItem) 
		{
            this.BarItem = barItem;
        }

        #endregion

        #region IWizardObject

        /// <summary>
        /// Each call builds a new UpdateAOProcessWizardSlide keyed by the bar item's KeyId.
        /// </summary>
        public IWizardSlide CreateNew()
        {
            return new UpdateAOProcessWizardSlide(this.KeyId);
        }

        public System.Type GetSlideType()
        {
            return typeof(UpdateAOProcessWizardSlide);
        }

        /// <summary>
        /// The key always follows BarItem.KeyId, and the setter discards any value assigned to it.
        /// </summary>
        public string KeyId
        {
            get { return this.BarItem.KeyId; }
            set { }
        }

        public WizardBarItem BarItem { get; set; }

        #endregion
    }

}
