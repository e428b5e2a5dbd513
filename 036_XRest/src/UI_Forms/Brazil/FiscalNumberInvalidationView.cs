/*
 * Window for invalidating a range of fiscal document numbers, declared entirely through the
 * bindable window builder. Every widget is bound by property or command name to the view model:
 * the document type and series combos, the start and end number entries, a justification, an
 * Inutilizar button running IssueCommand, and a grid listing existing invalidations. The view
 * itself holds no logic. Reacting to the document type change, issuing the invalidation and
 * filling the grid are all left to the view model behind those bindings.
 */
using RalnoRa.Utils;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Builder;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetSettings;
using XRest.ViewModel.Brazil;

namespace XRest.UI_Forms.Brazil
{
    public class FiscalNumberInvalidationView : XDBindableWindow<FiscalNumberInvalidationViewModel>
    {
        /// <summary>
        /// Widths and heights are in scaled pixels, because the window sets WidgetSizing to
        /// ScaledPixels.
        /// </summary>
        private const int DefaultLabelWidth = 85;
        private const int DefaultComboBoxWidth = 150;
        private const int DefaultWidgetHeight = 40;

        public FiscalNumberInvalidationView(FiscalNumberInvalidationViewModel viewModel)
        {
            // Set before MyBuild, whose widget settings refer to the view model's properties and
            // commands by name.
            DataContext = viewModel;
            MyBuild();
            ShowAll();
        }

        private void MyBuild()
        {
            int labelWidth = DefaultLabelWidth;
            int widgetHeight = DefaultWidgetHeight;
            int comboBoxWidth = DefaultComboBoxWidth;

            // Fixed width for the Inutilizar button, which is told not to use the available space.
            int buttonWidth = 120;
            // Height given to the invalidations grid at the bottom.
            int collectionLength = 300;

            // The first row pairs labels with the document combo, whose sensitivity follows
            // IsFromFunction and whose Changed signal runs BrDocumentTypeChangedCommand, the
            // series combo, and the start and end entries. Those entries use the Integer format
            // and take the spare width. The next vertical box nests a justification row capped at
            // 255 characters and a button row. The two consecutive GenerateBox calls close the
            // button row and then that vertical box. A rule and spacing separate this from the
            // grid bound to FiscalNumberInvalidationCollection and its selection.
            XDWindowBuilder<FiscalNumberInvalidationViewModel>.Create(this)
                .Window()
                .Properties(new WindowProperties
                {
                    Width = 900,
                    Height = 600,
                    WidgetSizing = SizeUnits.ScaledPixels,
                    Title = "INUTILIZAÇÕES"
                })
                .Buttons()
                .Exit()
                .GenerateButtons()

                .Content(new BoxSettings(ContentOrientation.Vertical))
                .Box(new BoxSettings(ContentOrientation.Vertical))
                .Widget(new RuleSettings(ContentOrientation.Horizontal))
                .Widget(new SpaceSettings(SpaceLocation.Start))
                .GenerateBox()

                .Box(new BoxSettings(ContentOrientation.Horizontal))
                .WidgetPair(new LabelSettings("Documento: ") { Width = labelWidth, UseAvailableSpace = false },
                    new ComboBoxSettings(nameof(DataContext.BrDocumentTypeCollection),
                        nameof(DataContext.BrDocumentTypeSelected), "Value")
                    {
                        UseAvailableSpace = false,
                        Height = widgetHeight,
                        Width = comboBoxWidth,
                        ExtraBindings = new BindableData[]
                        {
                            new BindableProperty("Sensitive", nameof(DataContext.IsFromFunction)),
                            new BindableEvent("Changed", nameof(DataContext.BrDocumentTypeChangedCommand))
                        }
                    }, null)
                .WidgetPair(new LabelSettings("Série: ") { Width = labelWidth, UseAvailableSpace = false },
                    new ComboBoxSettings(nameof(DataContext.SeriesCollection),
                        nameof(DataContext.SerieSelected),
                        "Value")
                    {
                        UseAvailableSpace = false,
                        Width = comboBoxWidth,
                        Height = widgetHeight
                    }, new WidgetPairSettings(ContentOrientation.Horizontal)
                    {
                        UseAvailableSpace = false
                    })
                .WidgetPair(new LabelSettings("N. Inicial: ") { Width = labelWidth, UseAvailableSpace = false },
                    new EntrySettings(nameof(DataContext.StartNumberEntry), EntryXD.FormatType.Integer)
                    {
                        Height = widgetHeight, UseAvailableSpace = true
                    }, new WidgetPairSettings(ContentOrientation.Horizontal) { UseAvailableSpace = true })
                .WidgetPair(new LabelSettings("N. Final: ") { Width = labelWidth, UseAvailableSpace = false },
                    new EntrySettings(nameof(DataContext.EndNumberEntry), EntryXD.FormatType.Integer)
                    {
                        Height = widgetHeight, UseAvailableSpace = true
                    }, new WidgetPairSettings(ContentOrientation.Horizontal)
                    {
                        UseAvailableSpace = true
                    })
                .GenerateBox()

                .Box(new BoxSettings(ContentOrientation.Vertical))
                .Widget(new SpaceSettings(SpaceLocation.Start))
                .Box(new BoxSettings(ContentOrientation.Horizontal))
                .WidgetPair(new LabelSettings("Justificação: ") { Width = labelWidth, UseAvailableSpace = false },
                    new EntrySettings(nameof(DataContext.JustificationEntry), EntryXD.FormatType.Text)
                    {
                        Height = widgetHeight,
                        UseAvailableSpace = true,
                        MaxLength = 255
                    }, new WidgetPairSettings(ContentOrientation.Horizontal) { UseAvailableSpace = true })
                .GenerateBox()
                .Widget(new SpaceSettings(SpaceLocation.Start))
                .Box(new BoxSettings(ContentOrientation.Horizontal))
                .Space(new SpaceSettings(SpaceLocation.Start))
                .Widget(new ButtonSettings(ButtonType.Normal, nameof(DataContext.IssueCommand), null,
                    "Inutilizar")
                {
                    Width = buttonWidth,
                    UseAvailableSpace = false
                })
                .GenerateBox()
                .GenerateBox()

                .Box(new BoxSettings(ContentOrientation.Vertical))
                .Widget(new SpaceSettings(SpaceLocation.Start))
                .Widget(new RuleSettings(ContentOrientation.Horizontal) { UseAvailableSpace = true })
                .Widget(new SpaceSettings(SpaceLocation.Start))
                .GenerateBox()
                .Box(new BoxSettings(ContentOrientation.Vertical))
                .Widget(new GridViewSettings(nameof(DataContext.FiscalNumberInvalidationCollection),
                    nameof(DataContext.FiscalNumberInvalidationSelected),
                    "XDctrGridViewColumns")
                { Height = collectionLength })

                .GenerateBox()

                .Show();
        }
    }
}
