using RalnoRa.Framework;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RalnoRa.GC.Core.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for RibbonButtonsCommandIdView.xaml
    /// </summary>
    public partial class RibbonButtonsCommandIdView
    {
        // Value by default
        private string _selectLine = RalnoRa.Utils.Localization.Language.Translate(36741);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="menu"></param>
        public RibbonButtonsCommandIdView(MenuGroups menu)
        {
            new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();
            // Every top-level item hangs under a "root" node; group nodes get the group Id as
            // their own Id so children can refer to it as parent.
            treeList.ItemsSource = AddToList(menu.Items.ToList<MenuItem>(), new List<Node>() { new Node(null, RalnoRa.Utils.Localization.Language.Translate(30319), null) { Id = "root" } }, "root");
        }

        /// <summary>
        /// Add the columns to the list
        /// </summary>
        /// <param name="items">Collection of Ribbon Items</param>
        /// <param name="list">List of Columns of the Table</param>
        /// <param name="parentId">Id of the parent column</param>
        /// <returns></returns>
        private List<Node> AddToList(List<MenuItem> items, List<Node> list, string parentId)
        {
            // A MenuGroup that is also a SplitMenuButton or MenuButton would be added twice, since
            // the group check is not part of the else-if chain.
            foreach (var item in items)
            {
                if (item is MenuGroup)
                {
                    var elem = (MenuGroup)item;
                    // Groups and split buttons are expanded; plain buttons are not, and
                    // ChangeExample relies on this to treat only unexpanded nodes as commands.
                    list.Add(new Node(parentId, elem.Caption, elem.Key) { Id = elem.Id.ToString(), IsExpanded = true });
                    AddToList(elem.Items, list, elem.Id.ToString());
                }

                if (item is SplitMenuButton)
                {
                    var elem = (SplitMenuButton)item;
                    list.Add(new Node(parentId, elem.Caption, elem.Key) { Id = elem.Id.ToString(), IsExpanded = true });
                    AddToList(elem.Items, list, elem.Id.ToString());
                }
                else if (item is MenuButton)
                {
                    var elem = (MenuButton)item;
                    list.Add(new Node(parentId, elem.Caption, elem.Key) { Id = elem.Id.ToString(), IsExpanded = false });
                }
            }

            return list;
        }

        /// <summary>
        /// Request to expand the example view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExampleViewRequest(object sender, RoutedEventArgs e)
        {
            // Resolved in the worst way possible
            if (ExampleView.Visibility == Visibility.Collapsed)
            {
                ExampleView.Visibility = Visibility.Visible;
                Button.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.User;
                // A zero ActualHeight means the example has not been laid out yet, so the window
                // is resized once SizeChanged reports the real height.
                if (ExampleView.ActualHeight == 0)
                {
                    ExampleView.SizeChanged += ExampleChangeSize;
                }
                else
                {
                    // The window limits grow by the example height plus 10 px, for example a 50 px
                    // example gives MaxHeight 660 and MinHeight 460.
                    MaxHeight = 600 + ExampleView.ActualHeight + 10;
                    Height = ActualHeight + ExampleView.ActualHeight + 10;
                    MinHeight = 400 + ExampleView.ActualHeight + 10;
                }
            }
            else if (ExampleView.Visibility == Visibility.Visible)
            {
                ExampleView.Visibility = Visibility.Collapsed;
                Button.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Edit;
                MinHeight = 400;
                // MaxHeight minus 600 is the extra height added when the example opened, so the
                // window shrinks back by that amount before the limits reset.
                Height = ActualHeight - (MaxHeight - 600);
                MaxHeight = 600;
            }
        }

        /// <summary>
        /// Event of SizeChanged of the Example view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExampleChangeSize(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Only unsubscribe when the example view is being shown
            if (ExampleView.Visibility == Visibility.Visible)
            {
                // Unsubscribing here keeps later size changes from growing the window again.
                ExampleView.SizeChanged -= ExampleChangeSize;

                MaxHeight = 600 + ExampleView.ActualHeight + 10;
                Height = ActualHeight + ExampleView.ActualHeight + 10;
                MinHeight = 400 + ExampleView.ActualHeight + 10;
            }
        }

        /// <summary>
        /// Change the example of the user control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeExample(object sender, SelectedItemChangedEventArgs e)
        {
            Example.Text = _selectLine;

            // Only nodes that are not expanded produce a link; groups and the root keep the
            // default prompt text.
            if (e.NewItem != null && e.NewItem is Node)
            {
                var newSelect = (Node)e.NewItem;
                if (!newSelect.IsExpanded)
                {
                    // The link uses the node's command id in the URL and its caption as the link
                    // text.
                    Example.Text = string.Format("<a href=\"{0}\">{1}</a>", "http://www.commands.example/execute/CommandId/" + newSelect.CommandId, newSelect.Caption);
                }
            }
        }

        /// <summary>
        /// Close view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClosedClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
