/*
 * Shows a dialog with fixed service rows above a scrollable grid of saved connections rebuilt from
 * the view model's ConnectionsList. The builder chain lays out the button bar, header labels and
 * one row per service, each row holding an image, a label and a button bound to a manage command.
 * The grid is a plain GTK table made outside the builder, wrapped in a scrolled window and
 * inserted as a native widget; a binding hands the table and the list to RefreshConnections, which
 * clears the table and lays one tile per credential in rows of four.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Builder;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetSettings;
using XRest.ViewModel.BuilderSamples;

using FontSize = SkinUtilsUI.Font.FontSize;

namespace XRest.UI_Forms.BuilderSamples
{
    public class SmartConnectView : XDBindableWindow<SmartConnectViewModel>
    {
        public SmartConnectView(SmartConnectViewModel viewModel)
        {
            int imageSize = 32;
            int labelWidth = 150;
            int buttonWidth = 175;
            DataContext = viewModel;
            var scrolledWindow = new ScrolledWindow();
            // Homogeneous, so all cells take the same size; five units of spacing separate the
            // tiles.
            var table = new Table(1, 1, true)
            {
                RowSpacing = 5,
                ColumnSpacing = 5
            };
            // A table cannot scroll by itself, so it is added through a viewport for the scrolled
            // window to move it.
            scrolledWindow.AddWithViewport(table);
            // Method group converted to the delegate shape, table plus credential list, that
            // BindWidgetWithAction takes here.
            Action<Table, List<TorveVoCredentials>> refreshConnections = RefreshConnections;
            // Ties the table to ConnectionsList so the refresh method receives the table together
            // with the list; nameof makes a renamed view-model member fail at compile time instead
            // of silently unbinding.
            BindWidgetWithAction(table, nameof(ViewModel.ConnectionsList), refreshConnections);

            // The second header label gets its Text from LicenseNumber through ExtraBindings. The
            // Frame at the end holds the scrolled window via NativeWidgetSettings, and
            // UseAvailableSpace on it and on the content lets the connections grid take the height
            // the fixed rows leave.
            XDWindowBuilder<SmartConnectViewModel>.Create(this).Dialog()
                .Properties(new WindowProperties { Width = 800, Height = 768, Title = "Smart Connect", WidgetSizing = SizeUnits.ScaledPixels })
                .Buttons().Exit()
                .Primary(new ButtonSettings(ButtonType.Add, nameof(ViewModel.OfflineCommand), 30186, ""))
                .Execute(new ButtonSettings(ButtonType.New, nameof(ViewModel.NewCommand), 30185, ""))
                .Execute(new ButtonSettings(ButtonType.Editar, nameof(ViewModel.EditCommand), null, ""))
                .Execute(new ButtonSettings(ButtonType.Delete, nameof(ViewModel.DeleteCommand), null, ""))
                .Execute(new ButtonSettings(ButtonType.Refresh, nameof(ViewModel.RefreshCommand), 37910, ""))
                .GenerateButtons()
                .Content(new BoxSettings(ContentOrientation.Vertical) { UseAvailableSpace = true })
                    .Box(new BoxSettings(ContentOrientation.Horizontal))
                    .Widget(new LabelSettings(39514) { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Middle, UseAvailableSpace = true })
                    .GenerateBox()
                    .Box(new BoxSettings(ContentOrientation.Horizontal))
                        .Widget(new LabelSettings("O seu utilizador é: ") { Bold = true, FontSize = FontSize.H3 })
                        .Widget(new LabelSettings("License Number") { Bold = true, FontSize = FontSize.H3, ExtraBindings = new BindableData[] { new BindableProperty("Text", nameof(ViewModel.LicenseNumber)), } })
                        .GenerateBox()
                        .Box(new BoxSettings(ContentOrientation.Horizontal))
                            .Widget(new ImageSettings("XDCloudBitmap") { Height = imageSize, Width = imageSize })
                            .Widget(new LabelSettings(40725) { Width = labelWidth })
                            .Widget(new ButtonSettings(ButtonType.Generic, nameof(ViewModel.ManageXDCloudCommand), 40727, "") { Width = buttonWidth })
                                .Space(new SpaceSettings(SpaceLocation.Start))
                            .GenerateBox()
                            .Widget(new RuleSettings(ContentOrientation.Horizontal))
                        .Box(new BoxSettings(ContentOrientation.Horizontal))
                            .Widget(new ImageSettings("QuameVelBitmap") { Height = imageSize, Width = imageSize })
                            .Widget(new LabelSettings(40720) { Width = labelWidth })
                            .Widget(new ButtonSettings(ButtonType.Generic, nameof(ViewModel.ManageQuameVelCommand), 40341, "") { Width = buttonWidth })
                                .Space(new SpaceSettings(SpaceLocation.Start))
                            .GenerateBox()
                            .Widget(new RuleSettings(ContentOrientation.Horizontal))
                        .Box(new BoxSettings(ContentOrientation.Horizontal))
                            .Widget(new ImageSettings("SibsBitmap") { Width = imageSize, Height = imageSize })
                            .Widget(new LabelSettings("SIBS") { Width = labelWidth })
                            .Widget(new ButtonSettings(ButtonType.Generic, nameof(ViewModel.ManageSibsCommand), 46972, "") { Width = buttonWidth })
                                .Space(new SpaceSettings(SpaceLocation.Start))
                            .GenerateBox()
                    .Frame(new FrameSettings(ContentOrientation.Vertical, 40343) { UseAvailableSpace = true })
                        .Widget(new NativeWidgetSettings(scrolledWindow) { UseAvailableSpace = true, Name = "SmartConnectionsBox" })
                    .GenerateFrame()
                .Show();
        }

        /// <summary>
        /// Rebuilds the grid from scratch on every call, so no tile outlives the list it came from.
        /// </summary>
        private static void RefreshConnections(Table table, List<TorveVoCredentials> credentialsList)
        {
            // Each existing tile is removed from the table and then disposed, releasing its native
            // widget instead of leaving it detached.
            foreach (SmartConnectObjectUI view in table)
            {
                table.Remove(view);
                view.Dispose();
            }

            // Each tile spans one column (left to right) and one row; bottom is passed as the
            // upper row edge and top as the lower one.
            uint left = 0;
            uint right = 1;
            uint bottom = 0;
            uint top = 1;
            // An empty list leaves the table with no tiles.
            foreach (var credentials in credentialsList)
            {
                var smartObjectUI = new SmartConnectObjectUI(credentials);
                // Every tile requests the same 180 by 120 size before scaling.
                smartObjectUI.WidthRequest = 180.scale();
                smartObjectUI.HeightRequest = 120.scaleHeight();
                // Attached with shrink options on both axes and one unit of padding on each side.
                table.Attach(smartObjectUI, left, right, bottom, top, AttachOptions.Shrink, AttachOptions.Shrink, 1, 1);
                left++;
                right++;
                // Wraps after four columns: the fourth tile sits in column 3, left then becomes 4,
                // so the row edges move down by one and the fifth credential lands in column 0 of
                // the second row.
                if (left == 4)
                {
                    left = 0;
                    right = 1;
                    bottom++;
                    top++;
                }
            }
        }
    }
}
