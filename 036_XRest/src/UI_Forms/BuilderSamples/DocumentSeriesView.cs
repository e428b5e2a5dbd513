/*
 * Builds the document series editing dialog entirely through the fluent XDWindowBuilder chain,
 * binding inputs, lists and buttons to members of DocumentSeriesViewModel by string name. The
 * layout is a horizontal content area split into two parts. The left vertical column holds
 * label/field pairs, checkboxes and a RAL block, and the right column holds the series grid.
 * Builder calls are order sensitive: each Box opens a container that a later GenerateBox closes,
 * and Show ends the chain.
 */
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Builder;
using XRest.UI_Widget.Bindable.WidgetSettings;
using XRest.ViewModel.BuilderSamples;

namespace XRest.UI_Forms.BuilderSamples
{
    /// <summary>
    /// Window whose widgets are all generated in the constructor; it has no other members, so its
    /// behaviour lives in the bound view model and its commands.
    /// </summary>
    public class DocumentSeriesView : XDBindableWindow<DocumentSeriesViewModel>
    {
        /// <summary>
        /// The layout constants are percentages or character counts handed to the settings objects.
        /// The left column takes 45 and the right 53, so the two columns sum to 98.
        /// </summary>
        public DocumentSeriesView(DocumentSeriesViewModel viewModel)
        {
            //Espaço horizontal em percentagem ocupado pelas labels
            const int PercentageHorizontalLabelSpace = 45;
            //Espaço vertical em percentagem ocupado pelas labels
            const int PercentageVerticalLabelSpace = 15;
            //Tamanho em em caracteres da imagem qque mostra se a expansão está activa ou inactive
            const int ImageDescriptionDataInCharacters = 3;
            //Altura em caracteres da imagem que mostra se a expansão esta activa ou inactiva
            const int ImageDescriptionTextHeightInCharacters = 4;
            //Percentage Width da área dos parâmetros vs lado direito do menu
            const int PercentageRightSideThatMustBeUsed = 53;

            // Passed to the grid as its Height, so changing it alters how tall the series list is.
            const int GridWidth = 83;

            // Assigned before the builder chain, which refers to view-model properties and
            // commands only by string name, so a renamed property is not caught by the compiler.
            DataContext = viewModel;

            // Exit takes no command, Primary runs SaveCommand, and each Execute adds one button
            // bound to a named command; GenerateButtons closes the button section before Content
            // starts. Nesting follows the Box/GenerateBox pairs. The RAL horizontal box (label
            // plus help image) closes at the first GenerateBox. The Ral text box then lands in the
            // left vertical column, which the second GenerateBox closes. The third Box holds only
            // the grid. Combo boxes take a list property, a selected-item property and an optional
            // third name; the grid takes list, selection and columns properties.
            XDWindowBuilder<DocumentSeriesViewModel>.Create(this)                
                    .Dialog()
                        .Properties(new WindowProperties
                        {
                            Title = Language.Translate(300),
                            Width = 900,
                            Height = 600
                        })
                    .Buttons()
                        .Exit()
                        .Primary(new ButtonSettings(ButtonType.Primary, "SaveCommand"))
                        .Execute(new ButtonSettings(ButtonType.New, "NewCommand"))
                        .Execute(new ButtonSettings(ButtonType.Delete, "DeleteCommand"))
                        .Execute(new ButtonSettings(ButtonType.Communicate, "CommunicateCommand", 41796))
                        .Execute(new ButtonSettings(ButtonType.Action, "FinalizeCommand", 35746))
                        .Execute(new ButtonSettings(ButtonType.Void, "VoidCommand", 31103))
                        .GenerateButtons()
                    .Content(new BoxSettings(ContentOrientation.Horizontal))
                        .Box(new BoxSettings(ContentOrientation.Vertical) { Width = PercentageHorizontalLabelSpace })
                            .WidgetPair(new LabelSettings(33177) {Width = PercentageVerticalLabelSpace }, new EntrySettings("SeriesId", EntryXD.FormatType.Integer))
                            .WidgetPair(new LabelSettings(33178) { Width = PercentageVerticalLabelSpace }, new EntrySettings("SeriesDescription", EntryXD.FormatType.Text))
                            .WidgetPair(new LabelSettings(30973) { Width = PercentageVerticalLabelSpace }, new ComboBoxSettings("SeriesTypeList", "SeriesType"))
                            .WidgetPair(new LabelSettings("CAE Relacionado") { Width = PercentageVerticalLabelSpace }, new ComboBoxSettings("CaeList", "CaeSelection"))
                            .WidgetPair(new LabelSettings(35328) { Width = PercentageVerticalLabelSpace }, new ComboBoxSettings("ApplicationList", "ApplicationSelection", "Value"))
                            .WidgetPair(new LabelSettings("Num Certificação") { Width = PercentageVerticalLabelSpace }, new EntrySettings("CertificationNumber", EntryXD.FormatType.Integer))
                            .WidgetPair(new LabelSettings(41175) { Width = PercentageVerticalLabelSpace }, new CalendarSettings("StartDate"))
                            .WidgetPair(new LabelSettings(41173) { Width = PercentageVerticalLabelSpace }, new CalendarSettings("EndDate"))
                            .WidgetPair(
                                new LabelSettings("Substituir pela série") { Width = PercentageVerticalLabelSpace }, 
                                new ComboBoxSettings("DocumentSeriesList", "ReplacementSeries", "Description"))
                            .Widget(new CheckBoxSettings("Inactive", 38845))
                            .Widget(new CheckBoxSettings("CashRegime", 14211))
                            .Widget(new CheckBoxSettings("Offline", 30186))
                        .Box(new BoxSettings(ContentOrientation.Horizontal) { Width = PercentageHorizontalLabelSpace })  
                            // RAL starts here
                            .Widget(new LabelSettings("RAL") { UseAvailableSpace = false })
                            .Widget(new ImageSettings("QuestionBitmap", "RalRamble") { Width = ImageDescriptionDataInCharacters, Height = ImageDescriptionTextHeightInCharacters })
                                .Space(new SpaceSettings(SpaceLocation.End))
                            .GenerateBox()
                            .Widget(new TextBoxSettings("Ral"))
                                .Space(new SpaceSettings(SpaceLocation.End))
                        .GenerateBox()
                        //RAL ends here
                        .Box(new BoxSettings(ContentOrientation.Vertical)
                        {
                            Width = PercentageRightSideThatMustBeUsed
                        })
                    .Widget(new GridViewSettings("DocumentSeriesList", "DocumentSeriesSelection", "DocumentSeriesColumns"){Height = GridWidth})
                    .GenerateBox()
                .Show();
        }
    }
}
