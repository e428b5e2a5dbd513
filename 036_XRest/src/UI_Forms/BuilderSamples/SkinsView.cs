/*
 * Builds a skin editing dialog entirely from one fluent builder chain run inside the constructor
 * of a window bound to SkinsViewModel. Each input widget is tied to the view model by a property
 * name string, and each button by a command name string, so the view keeps no values of its own
 * and all reading and saving happens on the view-model side. The chain opens containers (content,
 * boxes, tab control, tabs), and each must be closed by its matching Generate call, innermost
 * first, before Show displays the window.
 */
using static RalnoRa.Utils.Localization;
using XRest.UI_Widget.Bindable.Types;
using XRest.ViewModel.BuilderSamples;

using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.WidgetSettings;
using XRest.UI_Widget.Bindable.Builder;
using static XRest.SkinUtilsUI.Font;

using RalnoRa.Utils;

namespace XRest.UI_Forms.BuilderSamples
{
    /// <summary>
    /// The generic argument fixes the view-model type that all the string names in the builder
    /// settings refer to.
    /// </summary>
    public class SkinsView : XDBindableWindow<SkinsViewModel>
    {
        /// <summary>
        /// The constructor both lays out and shows the window, so creating the object is enough to
        /// open the dialog.
        /// </summary>
        public SkinsView(SkinsViewModel viewModel)
        {
            // Height of the tab control in scaled pixels; with the window at 425, about 155 units
            // remain for the skin selection row and the button bar.
            int skinListExpandedHeight = 270;
            // Width of the labels on the first tab, in front of the name and creator entries.
            int labelBoxWidth = 80;
            // Wider label width shared by every colour, offset and font row, so the pickers in
            // each box line up in one column.
            int labelWidth = 120;
            // Used as both sides of each colour picker, and also as the size of the offset entry
            // and the height of the font picker, which keeps those rows the same height.
            int colorPickerWidthHeight = 40;
            // Size of the preview button on the button tab.
            int exampleButtonWidth = 250; int exampleButtonHeight = 75;


            // The view model is assigned as data context before the builder chain, whose settings
            // carry only member names such as "SkinList" or "SaveCommand" rather than references
            // to them.
            DataContext = viewModel;

            // The button bar is generated before the content: Primary carries SaveCommand and
            // Execute adds a reset button bound to ResetCommand. The top row pairs the skin combo
            // box, whose items come from SkinList and whose choice goes to SelectedSkin, with an
            // add button. Each WidgetPair puts a label before its input; the offset pair also
            // passes WidgetPairSettings to lay the two out horizontally with the entry at the end,
            // and its entry takes integers only. Each Box closes with GenerateBox before its
            // GenerateTab, and GenerateTabControl precedes Show.
            XDWindowBuilder<SkinsViewModel>.Create(this)
                .Dialog()
                .Properties(new WindowProperties { Title = Language.Translate(40724), Width = 655, Height = 425, WidgetSizing = SizeUnits.ScaledPixels })
            .Buttons()
                .Exit()
                .Primary(new ButtonSettings(ButtonType.Ok, "SaveCommand", null, ""))
                .Execute(new ButtonSettings(ButtonType.Generic, "ResetCommand", 14337, ""))
            .GenerateButtons()
            .Content(new BoxSettings(ContentOrientation.Vertical))
                .Box(new BoxSettings(ContentOrientation.Horizontal))
                    .Widget(new LabelSettings("Skin:") { UseAvailableSpace = false })
                    .Widget(new ComboBoxSettings("SkinList", "SelectedSkin"))
                    .Widget(new ButtonSettings(ButtonType.Add, "AddSkinCommand", null, ""))
                .GenerateBox()
                .TabControl(new TabControlSettings { Height = skinListExpandedHeight })
                    .Tab(new TabSettings(ContentOrientation.Vertical, 1074))
                        .WidgetPair(new LabelSettings(30444) { Width = labelBoxWidth }, new EntrySettings("SkinName"))
                        .WidgetPair(new LabelSettings(34614) { Width = labelBoxWidth }, new EntrySettings("SkinCreator"))
                            .Space(new SpaceSettings(SpaceLocation.End))
                        .GenerateTab()
                    .Tab(new TabSettings(ContentOrientation.Horizontal, 13543))
                        .Box(new BoxSettings(ContentOrientation.Vertical))
                            .WidgetPair(new LabelSettings("Primeira cor:") { Width = labelWidth },
                                        new ColorPickerSettings("BoxFirstColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Segunda cor:") { Width = labelWidth },
                                        new ColorPickerSettings("BoxSecondColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Borda:") { Width = labelWidth },
                                        new ColorPickerSettings("BoxBorderColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Offset") { Width = labelWidth },
                                        new EntrySettings("BoxOffset", EntryXD.FormatType.Integer) { UseAvailableSpace = false, Width = colorPickerWidthHeight, Height = colorPickerWidthHeight },
                                        new WidgetPairSettings(ContentOrientation.Horizontal) { WidgetAlignment = WidgetAlignment.End })
                        .GenerateBox()
                        .Box(new BoxSettings(ContentOrientation.Vertical))
                            .WidgetPair(new LabelSettings("Fonte") { Width = labelWidth },
                                        new FontPickerSettings("BoxFont") { Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Cor da fonte 1:") { Width = labelWidth },
                                        new ColorPickerSettings("BoxFontColor1") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Cor da fonte 2:") { Width = labelWidth },
                                        new ColorPickerSettings("BoxFontColor2") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                        .GenerateBox()
                        .GenerateTab()
                    .Tab(new TabSettings(ContentOrientation.Horizontal, 13545))
                        .Box(new BoxSettings(ContentOrientation.Vertical))
                            .WidgetPair(new LabelSettings("Fundo de texto:") { Width = labelWidth },
                                        new ColorPickerSettings("ButtonTextBgColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Fundo da imagem:") { Width = labelWidth },
                                        new ColorPickerSettings("ButtonImageBgColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Borda:") { Width = labelWidth },
                                        new ColorPickerSettings("ButtonBorderColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Cor da fonte:") { Width = labelWidth },
                                        new ColorPickerSettings("ButtonFontColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                        .GenerateBox()
                        .Box(new BoxSettings(ContentOrientation.Vertical))
                            .WidgetPair(new LabelSettings("Clicado") { Width = labelWidth },
                                        new ColorPickerSettings("ButtonTextBgColorClicked") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Clicado") { Width = labelWidth },
                                        new ColorPickerSettings("ButtonImageBgColorClicked") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Clicado") { Width = labelWidth },
                                        new ColorPickerSettings("ButtonBorderColorClicked") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Clicado") { Width = labelWidth },
                                        new ColorPickerSettings("ButtonFontColorClicked") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                        .GenerateBox()
                        .Box(new BoxSettings(ContentOrientation.Vertical))
                            .Widget(new LabelSettings("Exemplo:"))
                            .Widget(new ButtonSettings(ButtonType.PrintAssist, "SampleButtonCommand", 38211, "") { Width = exampleButtonWidth, Height = exampleButtonHeight })
                        .GenerateBox()
                        .GenerateTab()
                    .Tab(new TabSettings(ContentOrientation.Horizontal, 13543))
                        .Box(new BoxSettings(ContentOrientation.Vertical))
                            .WidgetPair(new LabelSettings("Informação:") { Width = labelWidth },
                                        new ColorPickerSettings("MessageInfoColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Erro:") { Width = labelWidth },
                                        new ColorPickerSettings("MessageErrorColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Aviso:") { Width = labelWidth },
                                        new ColorPickerSettings("MessageWarningColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                        .GenerateBox()
                        .Box(new BoxSettings(ContentOrientation.Vertical))
                            .WidgetPair(new LabelSettings("Confirmação:") { Width = labelWidth },
                                        new ColorPickerSettings("MessageConfirmationColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                            .WidgetPair(new LabelSettings("Sucesso:") { Width = labelWidth },
                                        new ColorPickerSettings("MessageSuccessColor") { Width = colorPickerWidthHeight, Height = colorPickerWidthHeight })
                        .GenerateBox()
                        .GenerateTab()
                .GenerateTabControl()
            .Show();
        }
    }
}
