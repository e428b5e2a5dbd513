/*
 * Lets the user pick item groups from a checkable tree filled by FamiliesPresenter, with an extra
 * translated entry appended to the list. The first root node starts checked and without an expand
 * button, and its checkbox can be enabled or disabled through handlers bound in the XAML. Moving
 * forward requires at least one checked node below that first root. Result pairs the first root's
 * checked state with the checked groups beneath it, gathered by a recursive walk of the tree.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.TreeList;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Interaction logic for FamiliesWizardSlide.xaml
    /// </summary>
    public partial class FamiliesWizardSlide : UserControl, IWizardSlide
    {
        public FamiliesWizardSlide(string keyId)
        {
            KeyId = keyId;

            InitializeComponent();
            // The presenter's list is copied into a new list, so appending the extra entry does
            // not touch the presenter's collection.
            var Items = new List<ItemGroupBE>(new FamiliesPresenter().GetEntityList(false));
            Items.Add(new ItemGroupBE() { Description = Language.Translate(4223) });
            Tree.ItemsSource = Items;
            // Nodes[0] is the first root node of the tree; this and the other uses of it assume
            // the tree has at least one node.
            Tree.View.Nodes[0].IsChecked = true;
            Tree.View.Nodes[0].IsExpandButtonVisible = DevExpress.Utils.DefaultBoolean.False;

        }

        public string KeyId { get; set; }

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

        public bool CanNavigateNextSlide()
        {
            // Only the descendants of the first root are counted. The root's own check does not
            // satisfy this test, and a failure shows a warning box and keeps the user on this
            // slide.
            if(FindCheckedNodes(Tree.View.Nodes[0].Nodes).Count > 0)
                return true;
            MessageBox.Show(Language.Translate(40859), Language.Translate(40836), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return false;
        }

        public event System.EventHandler RequestPreviousSlide;

        public event System.EventHandler RequestNextSlide;

        public event System.EventHandler RequestFinishWizard;

        public event System.EventHandler RequestNextButtonFocus;

        public string NextButtonText
        {
            get { return null; }
        }

        public object Result
        {
            get
            {
                // Key is the first root's checked state, with an unset state read as false. Value
                // is the depth-first list of checked nodes below it.
                return new KeyValuePair<bool, List<ItemGroupBE>>(Tree.View.Nodes[0].IsChecked.GetValueOrDefault(), FindCheckedNodes(Tree.View.Nodes[0].Nodes));
            }
        }

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        private void SearchBoxEditorLoaded(object sender, RoutedEventArgs e)
        {
            // Focuses the search editor once it has loaded, so the user can type straight away.
            if (sender != null && sender is FrameworkElement)
                ((FrameworkElement)sender).Focus();
        }

        private void EnableHeadCheckBox(object sender, RoutedEventArgs e)
        {
            Tree.View.Nodes[0].IsCheckBoxEnabled = true;
        }

        private void DisableHeadCheckBox(object sender, RoutedEventArgs e)
        {
            Tree.View.Nodes[0].IsCheckBoxEnabled = false;
            // Unchecking as well as disabling keeps the key of Result false while the head
            // checkbox cannot be used.
            Tree.View.Nodes[0].IsChecked = false;
        }

        /// <summary>
        /// Walks the nodes depth first, adding a checked node before its children. Unchecked
        /// parents are still searched, so for A (unchecked) holding B (checked) and C (checked),
        /// the result is [B, C].
        /// </summary>
        List<ItemGroupBE> FindCheckedNodes(TreeListNodeCollection Nodes)
        {
            List<ItemGroupBE> Items = new List<ItemGroupBE>();
            foreach (TreeListNode node in Nodes)
            {
                if (node.IsChecked.GetValueOrDefault())
                    Items.Add((ItemGroupBE)node.Content);
                if (node.HasChildren)
                    Items.AddRange(FindCheckedNodes(node.Nodes));
            }
            return Items;
        }
    }
}
