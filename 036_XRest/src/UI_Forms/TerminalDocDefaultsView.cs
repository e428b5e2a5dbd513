/*
 * Shows a 450×200 bindable window for a TerminalDocDefaultsViewModel, which is set as the
 * DataContext before any widget is added. In a vertical layout, a title label takes its LabelProp
 * from TerminalDescription, and two combo boxes are bound by name to the document type and
 * document series members. A green button and the window's save action both run SaveCommand.
 */
using RalnoRa.ViewModel;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.WidgetSettings;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.Custom;

namespace XRest.UI_Forms
{
    public sealed class TerminalDocDefaultsView : XDBindableWindow<TerminalDocDefaultsViewModel>
    {
        public TerminalDocDefaultsView(TerminalDocDefaultsViewModel viewModel)
        {
            // Set ViewModel as DataContext to provide container bindings.
            DataContext = viewModel;

            var properties = new WindowProperties
            {
                Width         = 450,
                Height      = 200
            };

            // Build window and content
            BuildWindow(properties);

            // Orientation for boxes
            SetOrientation(new BoxSettings(ContentOrientation.Vertical));

            // Add title
            AppendWidget(new LabelSettings(0) 
            {
                ExtraBindings = new BindableData[] { new BindableProperty("LabelProp", "TerminalDescription") } 
            });

            // Add widgets
            AppendWidget(new ComboBoxSettings("DocumentTypes", "SelectedDocumentType", "Description"));
            // The three strings are view-model member names plus the "Description" field, so
            // renaming those view-model properties breaks the binding without a compile error.
            AppendWidget(new ComboBoxSettings("DocumentSeries", "SelectedDocumentSeries", "Description"));

            // Displays window buttons - onSave, onCancel
            SetWindowButtons(true, "SaveCommand", new [] { 
                new ButtonSettings(RalnoRa.Utils.ButtonType.GreenButton, "SaveCommand", 31) });

            // Show window;
            ShowAll();
        }
    }
}
