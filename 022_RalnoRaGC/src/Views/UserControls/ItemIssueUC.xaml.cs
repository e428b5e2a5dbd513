/*
 * Edits a list of item issues through an ItemIssueInfoViewModel built from the
 * RequestItemIssueInfoEventArgs passed in, and passes Save and Validate straight to that view
 * model. On load, focus goes to the first TextEdit inside the first item container. Removing an
 * issue moves focus, at Render priority, to the last TextEdit found in that same first container.
 * Pressing Enter in a quantity editor accepts only a positive decimal: it runs CheckQuantity and
 * moves focus on, and otherwise shows an info message.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RalnoRa.Business;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views.UserControls
{
    public partial class ItemIssueUC : UserControl
    {
        RalnoRa.ViewModel.ItemIssueInfoViewModel _viewModel;
        public ItemIssueUC(RequestItemIssueInfoEventArgs args)
        {
            DataContext = _viewModel = new RalnoRa.ViewModel.ItemIssueInfoViewModel(args);
            InitializeComponent();
            Loaded += ItemIssueUC_Loaded;
            Unloaded += ItemIssueUC_Unloaded;
        }

        public void Save()
        {
            _viewModel.Save();
        }

        void ItemIssueUC_Loaded(object sender, RoutedEventArgs e)
        {
            // With no items, ContainerFromIndex(0) returns null, so the search returns null and no
            // TextEdit is found.
            TextEdit FirstEdit = FindVisualChild<TextEdit>(uiItemsControl.ItemContainerGenerator.ContainerFromIndex(0));

            FocusManager.SetFocusedElement(uiItemsControl, FirstEdit);
        }
        void ItemIssueUC_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both handlers are removed on the first unload, so the control does not set focus
            // again if it is loaded a second time.
            Loaded -= ItemIssueUC_Loaded;
            Unloaded -= ItemIssueUC_Unloaded;
        }

        public RalnoRa.Entities.FunctionResponse Validate()
        {
            return _viewModel.Validate();
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own children are
        /// searched. It returns null when depObj is null or no descendant has type T.
        /// </summary>
        public T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childItem = FindVisualChild<T>(child);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Works like FindVisualChild but visits children from last to first. With three sibling
        /// TextEdits it returns the third one.
        /// </summary>
        public T FindLastVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                int count = VisualTreeHelper.GetChildrenCount(depObj);
                for (int i = count-1; i >= 0 ; i--)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childItem = FindLastVisualChild<T>(child);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }

        private void RemoveItemIssue(object sender, RoutedEventArgs e)
        {

            // The ButtonClose's Tag holds the ItemIssueViewModel of the row being removed.
            RalnoRa.ViewModel.ItemIssueViewModel it = (RalnoRa.ViewModel.ItemIssueViewModel)((ButtonClose)sender).Tag;
            if (_viewModel.RemoveIssue(it))
            {
                // The TextEdit is looked up now, right after the removal, but focus is set only
                // later through the dispatcher.
                TextEdit LastTextEdit = FindLastVisualChild<TextEdit>(uiItemsControl.ItemContainerGenerator.ContainerFromIndex(0));

                // Render priority lets pending layout and rendering work run before focus is set.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    FocusManager.SetFocusedElement(uiItemsControl, LastTextEdit);
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        private void Quantity_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            // A null or non-decimal EditValue, zero, or a negative number all fall through to the
            // info message.
            if (((TextEdit)sender).EditValue is decimal quantity && quantity > 0)
            {
                _viewModel.CheckQuantity();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Utils.Utils.FocusNext();
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(39590), Language.Translate(39688));
            }
        }
    }
}
