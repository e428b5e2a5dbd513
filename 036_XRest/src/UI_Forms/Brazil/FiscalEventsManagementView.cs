/*
 * Window where the user picks a fiscal event type, fills in its details and issues it. A change in
 * the type combo runs AlterFiscalEventCommand, and the view model's AlterFiscalEventRequest
 * rebuilds the embedded details view for that type. The Emitir Evento button runs
 * IssueEventCommand, and IssueEventRequest lets the details view validate and send. The window
 * closes only when issuing succeeds; otherwise the details view's error dialog is shown and the
 * form stays open.
 */
using System;
using RalnoRa.Utils;
using XRest.ViewModel.Brazil;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Builder;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Forms.Brazil
{
    public class FiscalEventsManagementView : XDBindableWindow<FiscalEventsManagementViewModel>
    {
        private const int DefaultLabelWidth = 120;
        private readonly FiscalEventsDetailsView _fiscalEventsDetailsView;

        public FiscalEventsManagementView(FiscalEventsManagementViewModel viewModel)
        {
            DataContext = viewModel;
            // The details view is created before MyBuild so the builder can embed it as a native
            // widget. Both request handlers are attached before the window is built.
            _fiscalEventsDetailsView = new FiscalEventsDetailsView(viewModel);
            DataContext.AlterFiscalEventRequest += OnAlterFiscalEvent;
            DataContext.IssueEventRequest += OnIssueEvent;
            MyBuild();
            ShowAll();
        }
        
        private void MyBuild()
        {
            int labelWidth = DefaultLabelWidth;
            int widgetHeight = 40;
            int comboBoxWidth = 400;

            // Lays out a rule and spacing, then a labelled combo bound to EventCollection and
            // EventSelected that shows each item's Value and whose Changed signal runs
            // AlterFiscalEventCommand. After that comes a titled section embedding the details
            // view. The primary button uses the Save type and runs IssueEventCommand. Sizes are in
            // scaled pixels.
            XDWindowBuilder<FiscalEventsManagementViewModel>.Create(this)
                .Window()
                .Properties(new WindowProperties
                {
                    Width = 800,
                    Height = 400,
                    WidgetSizing = SizeUnits.ScaledPixels,
                    Title = "EVENTOS"
                })
                .Buttons()
                .Exit()
                .Primary(new ButtonSettings(ButtonType.Save, nameof(DataContext.IssueEventCommand), null,
                    "Emitir Evento"))
                .GenerateButtons()

                .Content(new BoxSettings(ContentOrientation.Vertical)
                {
                    UseAvailableSpace = true
                })
                .Box(new BoxSettings(ContentOrientation.Vertical))
                .Widget(new RuleSettings(ContentOrientation.Horizontal) { UseAvailableSpace = true })
                .Widget(new SpaceSettings(SpaceLocation.Start))
                .GenerateBox()
                .Box(new BoxSettings(ContentOrientation.Horizontal))
                .WidgetPair(new LabelSettings("Tipo de Evento: ") { Width = labelWidth }, new ComboBoxSettings(
                    nameof(DataContext.EventCollection), nameof(DataContext.EventSelected), "Value")
                    {
                        Height = widgetHeight,
                        Width = comboBoxWidth,
                        ExtraBindings = new BindableData[]
                            { new BindableEvent("Changed", nameof(DataContext.AlterFiscalEventCommand)) }
                    }
                    , new WidgetPairSettings(ContentOrientation.Horizontal)
                    {
                        WidgetAlignment = WidgetAlignment.Start
                    })
                .GenerateBox()
                .Box(new BoxSettings(ContentOrientation.Vertical))
                .Widget(new SpaceSettings(SpaceLocation.Start))
                .Widget(new RuleSettings(ContentOrientation.Horizontal) { UseAvailableSpace = true })
                .Widget(
                    new LabelSettings("Detalhes do Evento Fiscal") { Width = labelWidth })
                .Widget(new SpaceSettings(SpaceLocation.Start))
                .Widget(new NativeWidgetSettings(_fiscalEventsDetailsView))
                .GenerateBox()

                .Show();
        }

        private void OnAlterFiscalEvent(object sender, AlterFiscalEventArgs e)
        {
            // The details view treats an EventTypeId of -1 as no selection and clears itself
            // instead of building a form.
            _fiscalEventsDetailsView.BuildDetailsForEventType(e.EventTypeId);
        }

        /// <summary>
        /// Any error has already been shown by the details view. A failed issue therefore just
        /// leaves this window open so the user can correct the input.
        /// </summary>
        private void OnIssueEvent(object sender, EventArgs e)
        {
            if (_fiscalEventsDetailsView.IssueEvent().Success)
            {
                DestroyWindow();
            }
        }

        private void DestroyWindow()
        {
            ExitWindow(null);
        }
    }
}
