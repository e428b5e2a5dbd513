/*
 * A WPF control for editing an item's batch entries, backed by a BatchInfoViewModel that is built
 * from the passed event args and used as DataContext. On load it focuses the first TextEdit inside
 * the first item container. Removing a batch moves focus to the last TextEdit in that container
 * once rendering has caught up. Pressing Return in a TextEdit either has the view model check
 * quantities and moves focus on, or shows a warning. Validate, Save and AutoFill hand straight off
 * to the view model.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using RalnoRa;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Business;
using RalnoRa.Entities;
using DevExpress.Xpf.Editors;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views.UserControls
{
    /// <summary>
    /// Interaction logic for BatchInfoUC.xaml
    /// </summary>
    public partial class BatchInfoUC : UserControl
    {
        #region Private Members
        private BatchInfoViewModel _viewModel;
        #endregion

        #region Constructors
        public BatchInfoUC(ItemBatchInfoEventArgs args)
        {
            // DataContext is set before InitializeComponent so the bindings created from the XAML
            // resolve against the view model as soon as they exist.
            DataContext = _viewModel = new BatchInfoViewModel(args);
            InitializeComponent();

            Loaded += BatchInfoUC_Loaded;
            Unloaded += BatchInfoUC_Unloaded;

        }

        void BatchInfoUC_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both handlers are detached on the first unload, so if the control is shown again the
            // initial focus step does not run a second time.
            Loaded -= BatchInfoUC_Loaded;
            Unloaded -= BatchInfoUC_Unloaded;
        }

        void BatchInfoUC_Loaded(object sender, RoutedEventArgs e)
        {
            // If no container has been generated for index 0, the search gets null and returns
            // null, and focus is set to null.
            var tE = FindVisualChild<TextEdit>(uiItemsControl.ItemContainerGenerator.ContainerFromIndex(0));

            FocusManager.SetFocusedElement(uiItemsControl, tE);
        }
        #endregion

        #region Event Handlers
        public FunctionResponse Validate()
        {
            return _viewModel.Validate();
        }

        /// <summary>
        /// Depth-first search in child order that tests each child before its descendants and
        /// returns the first match; null input or no match yields null.
        /// </summary>
        public T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                        return (T)(object)child;

                    var childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Same walk as FindVisualChild but over children from last to first, so the match returned
        /// is the last one in visual order, except that a matching parent still wins over its own
        /// descendants.
        /// </summary>
        public T FindLastVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // search backwards!
                for (var i = VisualTreeHelper.GetChildrenCount(depObj) - 1; i >= 0 ; i--)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                        return (T)(object)child;

                    var childOfChild = FindLastVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return default(T);
        }

        private void RemoveBatch(object sender, RoutedEventArgs e)
        {
            // The clicked element's Tag must hold the batch view model; any other Tag makes this
            // cast throw.
            var b = (ItemBatchViewModel)((FrameworkElement)sender).Tag;

            if(_viewModel.RemoveBatch(b))
            {
              var tE = FindLastVisualChild<TextEdit>(uiItemsControl.ItemContainerGenerator.ContainerFromIndex(0));

              // Focusing is queued at Render priority so it runs after the visual tree has caught
              // up with the removal.
              Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                  FocusManager.SetFocusedElement(uiItemsControl, tE);

                                                }), System.Windows.Threading.DispatcherPriority.Render, null);
            }
        }

        private void TextEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // A null or non-decimal EditValue compares as not greater than zero and shows the warning.
                if ((((TextEdit)sender).EditValue as decimal?) > 0)
                {
                    _viewModel.CheckQuantity();

                    // FocusNext is deferred the same way, letting changes made by CheckQuantity
                    // render before focus moves.
                    Dispatcher.BeginInvoke(new Action(() =>
                                                      {
                                                        Utils.Utils.FocusNext(); 
                                                      }),
                                          System.Windows.Threading.DispatcherPriority.Render, 
                                          null);

                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(39688)); 
                }
            }
        }

        #region Public Methods

        public void Save()
        {
            _viewModel.Save();
        }

        public void AutoFill()
        {
            _viewModel.AutoFill(false);
        }
        #endregion
        #endregion
    }
}
