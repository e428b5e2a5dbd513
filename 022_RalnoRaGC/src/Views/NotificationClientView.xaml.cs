/*
 * Hosts a notification panel that is bound to a NotificationClientViewModel and slides and fades
 * in and out with storyboard animations. Assigning ViewModel hooks the model's remove-animation
 * request. When that request fires, the sending notification is dropped from both of the model's
 * collections after a short delay. Show and Close drive the open state: Show animates in and
 * refreshes each notification's elapsed-time text, and Close animates out, then collapses the
 * control. The Clear All button dismisses every notification in the main list.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using RalnoRa.GC.ViewModel;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Windows.Media.Animation;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for NotificationClientView.xaml
    /// </summary>
    public partial class NotificationClientView : UserControl
    {
        /// <summary>
        /// Backing field for ViewModel. It is also read by the removal callback and by Show, Close
        /// and Clear All, so a model must be assigned before any of those run.
        /// </summary>
        private NotificationClientViewModel _viewModel;

        public NotificationClientView()
        {
            InitializeComponent();
            // Sets the theme name of the Clear All button to "None" so that it does not take the
            // DevExpress theme applied to the rest of the view.
            ThemeManager.SetThemeName(ClearAllButton, "None");
        }

        public NotificationClientViewModel ViewModel
        {
            get { return _viewModel; }
            // The handler is first unhooked from the outgoing model so that a replaced model can
            // no longer trigger removals in this view. It is then hooked to the new model, which
            // also becomes the DataContext for the XAML bindings.
            internal set
            {
                if (_viewModel != null)
                    _viewModel.OnRunRemoveAnimationRequest -= new EventHandler<EventArgs>(OnRunRemoveAnimationRequest);

                _viewModel = value;
                _viewModel.OnRunRemoveAnimationRequest += new EventHandler<EventArgs>(OnRunRemoveAnimationRequest);
                this.DataContext = _viewModel;
            }
        }

        /// <summary>
        /// Climbs the tree one parent at a time through GetParentObject and returns the first
        /// ancestor of type T. It returns null once a node has no parent. The child itself is never
        /// tested, only its ancestors.
        /// </summary>
        public T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = GetParentObject(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                //use recursion to proceed with next level
                return TryFindParent<T>(parentObject);
            }
        }

        /// <summary>
        /// Resolves a parent in order. For a ContentElement it tries the content parent, then the
        /// logical parent of a FrameworkContentElement. For a FrameworkElement it tries the logical
        /// parent. Anything else, or a FrameworkElement with no logical parent, falls back to the
        /// visual parent. A null child yields null.
        /// </summary>
        public DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            ContentElement contentElement = child as ContentElement;

            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            //if it's not a ContentElement, try the logical parent of a FrameworkElement
            FrameworkElement element = child as FrameworkElement;
            if (element != null)
            {
                DependencyObject parent = element.Parent;
                if (parent != null) return parent;
            }

            //handle if the item isn't FrameworkElement or FrameworkContentElement. ex: a DrawingVisual
            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Only BaseNotification senders are handled. A background thread waits 500 ms, then
        /// marshals the removal to the UI dispatcher, because the bound collections must be changed
        /// on that thread. Each Contains check makes the removal a no-op when the notification is
        /// already gone from a collection.
        /// </summary>
        private void OnRunRemoveAnimationRequest(object sender, EventArgs e)
        {
            if (sender is BaseNotification)
            {
                var notification = sender as BaseNotification;
                new Thread(() =>
                {
                    Thread.Sleep(500);
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if ( _viewModel.Notifications.Contains(notification))
                            _viewModel.Notifications.Remove(notification);
                            if ( _viewModel.QuickNotifications.Contains(notification))
                                _viewModel.QuickNotifications.Remove(notification);
                    }));
                }).Start();
            }
        }

        /// <summary>
        /// Scrolls the list to its newest entries at the bottom and takes focus. It then runs two
        /// animations: opacity from 0 to 1 over 250 ms, and a margin change from -420 left and
        /// right (keeping the target's top and bottom) to targetMargin over 200 ms.
        /// </summary>
        public void Show(Thickness targetMargin)
        {
            NotificationScrollViewer.ScrollToBottom();
            this.Focus();

            Storyboard storyboard = new Storyboard();
            DoubleAnimation opacityDa = new DoubleAnimation(0, 1, new TimeSpan(0, 0, 0, 0, 0250));
            Storyboard.SetTargetProperty(opacityDa, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(opacityDa);

            ThicknessAnimation marginDa = new ThicknessAnimation(new Thickness(-420, targetMargin.Top, -420, targetMargin.Bottom), targetMargin, new TimeSpan(0, 0, 0, 0, 0200));
            Storyboard.SetTargetProperty(marginDa, new PropertyPath(FrameworkElement.MarginProperty));
            storyboard.Children.Add(marginDa);
            storyboard.Begin(this);

            // IsOpen is set and the control made visible right after the storyboard starts.
            _viewModel.IsOpen = true;
            this.Visibility = System.Windows.Visibility.Visible;
            // Raising change for TimeSinceString makes the bindings re-read each notification's
            // elapsed-time text, so it reflects the moment the panel opens.
            foreach (var item in _viewModel.Notifications)
            {
                item.RaisePropertyChanged("TimeSinceString");
            }
        }

        /// <summary>
        /// IsOpen is cleared before the animation starts. The panel fades from 1 to 0 over 250 ms
        /// while its left and right margins go from the current values to -420 over 300 ms. The top
        /// and bottom margins are kept.
        /// </summary>
        public void Close()
        {
            _viewModel.IsOpen = false;

            Storyboard storyboard = new Storyboard();
            DoubleAnimation opacityDa = new DoubleAnimation(1, 0, new TimeSpan(0, 0, 0, 0, 0250));
            Storyboard.SetTargetProperty(opacityDa, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(opacityDa);

            ThicknessAnimation marginDa = new ThicknessAnimation(this.Margin,new Thickness(-420, this.Margin.Top, -420, this.Margin.Bottom), new TimeSpan(0, 0, 0, 0, 0300));
            Storyboard.SetTargetProperty(marginDa, new PropertyPath(FrameworkElement.MarginProperty));
            storyboard.Children.Add(marginDa);

            // Visibility is collapsed only when the whole storyboard completes, which means after
            // the longer 300 ms margin animation.
            storyboard.Completed += (s, a) =>
            {
                this.Visibility = System.Windows.Visibility.Collapsed; ;
            };

            storyboard.Begin(this);
        }

        /// <summary>
        /// Calls Dismiss on each notification in the main collection. QuickNotifications is not
        /// iterated here.
        /// </summary>
        private void OnClearAllbuttonClicked(object sender, RoutedEventArgs e)
        {
            foreach (var item in _viewModel.Notifications)
            {
                item.Dismiss();
            }

            Console.WriteLine();
        }
    }
}
