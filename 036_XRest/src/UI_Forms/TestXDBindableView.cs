/*
 * Builds a 1024×768 test window for TestXDBindableViewModel with XDBindableWindow's builder calls,
 * bound by property and command names to the DataContext set first. Each Push call opens a nested
 * container that later appends go into, and its matching Pop returns to the enclosing one, so the
 * calls must close in reverse order. The window nests a horizontal box of two check boxes, a
 * notebook with two tabs, and a frame that holds a custom TestWidget. Below the content sits a row
 * of window buttons, one per view-model command.
 */
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.WidgetSettings;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.Custom;
using XRest.ViewModel;

namespace XRest.UI_Forms
{
    public sealed class TestXDBindableView : XDBindableWindow<TestXDBindableViewModel>
    {
        public TestXDBindableView(TestXDBindableViewModel viewModel)
        {
            // Set ViewModel as DataContext to provide container bindings.
            DataContext = viewModel;


            var properties = new WindowProperties
            {
                Width = 1024,
                Height = 768,
                Title = "TestBindableView"
            };

            // Build window and content
            BuildWindow(properties);

            // Orientation for boxes
            SetOrientation(new BoxSettings(ContentOrientation.Vertical));

            // Add entry
            AppendLabelWidgetPair(new LabelSettings(1000), new EntrySettings("Text1", EntryXD.FormatType.Text));

            // Add 2nd entry
            AppendLabelWidgetPair(new LabelSettings(1001), new EntrySettings("Int1", EntryXD.FormatType.Integer));

            // Add a horizontal box 
            PushNewBox(new BoxSettings(ContentOrientation.Horizontal));
            // Both check boxes go into the horizontal box opened just above, not the window's
            // vertical layout.
            AppendWidget(new CheckBoxSettings("Check1", 1002) { UseAvailableSpace = false });
            AppendWidget(new CheckBoxSettings("Check2", 1003) { UseAvailableSpace = false });
            // Later widgets go back into the top-level vertical layout.
            PopBox();

            // Add notebook
            PushNewNotebook();

            // Add tab
            PushNewNotebookTab(new TabSettings(ContentOrientation.Vertical, 10000));

            // Add entries
            AppendLabelWidgetPair(new LabelSettings(10001), new EntrySettings("Text2", EntryXD.FormatType.Text));
            AppendLabelWidgetPair(new LabelSettings(10002), new EntrySettings("Text3", EntryXD.FormatType.Text));
            // Closes the first tab, so the next PushNewNotebookTab adds a sibling tab to the same
            // notebook.
            PopNotebookTab();

            // Add another tab
            PushNewNotebookTab(new TabSettings(ContentOrientation.Vertical, 10000));

            // Add entries
            AppendLabelWidgetPair(new LabelSettings(10003), new EntrySettings("Text4", EntryXD.FormatType.Text));
            AppendLabelWidgetPair(new LabelSettings(10004), new EntrySettings("Text5", EntryXD.FormatType.Text));
            // This box is nested inside the second tab, so it is popped before that tab and the
            // tab before the notebook.
            PushNewBox(new BoxSettings(ContentOrientation.Horizontal));
            // The space is appended ahead of the button within this horizontal box.
            AppendSpace(new SpaceSettings(SpaceLocation.Start));

            // Runs ShowAllValues, and its Sensitive property follows NotebookButtonSensitive, so
            // the view model can enable or disable it.
            AppendWidget(new ButtonSettings(RalnoRa.Utils.ButtonType.BlackButton, "ShowAllValues", 1000) 
            {
                ExtraBindings = new BindableData[] { new BindableProperty("Sensitive", "NotebookButtonSensitive") }
            });
            PopBox();
            PopNotebookTab();
            PopNotebook();

            // Add calendar
            AppendLabelWidgetPair(new LabelSettings(1004), new CalendarSettings("Date1"));

            // Add combobox
            AppendLabelWidgetPair(new LabelSettings(1005), new ComboBoxSettings("Collection", "Selected", "Description"));

            // Add gridview
            AppendWidget(new GridViewSettings("GridCollection", "GridSelected", "Columns"));

            // Add rule
            AppendWidget(new RuleSettings(ContentOrientation.Horizontal));

            // Add frame
            PushNewFrame(new FrameSettings(ContentOrientation.Vertical, 10000));
            // Each pair names the widget-side property first and the view-model property second,
            // as with LabelProp/TerminalDescription in the other views.
            var bindings = new BindableData[] { 
                new BindableProperty("Text1", "CustomText1"),
                new BindableProperty("Text2", "CustomText2")
            };

            // Add custom widget
            var customWidget = new TestWidget(this, bindings);
            // TestWidget gets this window and the bindings in its constructor, and is then placed
            // in the open frame like any built-in widget.
            AppendCustomWidget(customWidget);
            // Closes the frame, which ends the nesting before the window buttons are added.
            PopFrame();

            // Displays window buttons - onSave, onCancel
            SetWindowButtons(true, "ShowAllValues", new[] {
                new ButtonSettings(RalnoRa.Utils.ButtonType.BackButton, "ChangeCheck1", 27),
                new ButtonSettings(RalnoRa.Utils.ButtonType.Bluebutton, "ShowSelected", 34001),
                new ButtonSettings(RalnoRa.Utils.ButtonType.CancelButton, "ResetCombo", 33930),
                new ButtonSettings(RalnoRa.Utils.ButtonType.OrangeButton, "FlipCollections", 399),
                new ButtonSettings(RalnoRa.Utils.ButtonType.Bluebutton, "ShowAllValues", 14208),
                new ButtonSettings(RalnoRa.Utils.ButtonType.RedButton, "SetCustomWidgetValues", 1)});

            // Show window;
            ShowAll();
        }
    }
}
