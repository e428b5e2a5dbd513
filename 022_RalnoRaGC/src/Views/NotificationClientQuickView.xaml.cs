/*
 * Shows short-lived notification popups from the main window's notification view model, sliding
 * each item's container in from the right, holding it, then fading and sliding it out before
 * removing it from the quick list. Once the control loads, the view model's two events drive every
 * animation; the notification is the event sender, and its index in QuickNotifications locates its
 * container in NotificationItemsControl. Hovering pauses the timed exit, and a remove request runs
 * an immediate exit that also drops the item from the full list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RalnoRa.GC.ViewModel;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for NotificationClientQuickView.xaml
    /// </summary>
    public partial class NotificationClientQuickView : UserControl
    {
        /// <summary>
        /// Stays null until the control loads inside a MainWindow, so the event handlers below only
        /// run after that point.
        /// </summary>
        private NotificationClientViewModel _viewModel;
        public NotificationClientQuickView()
        {
            this.InitializeComponent();
        }

        private void ViewModel_OnQuickNotificationRequest(object sender, EventArgs e)
        {
            this.DataContext = _viewModel;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Under any other main window no view model is taken and no events are subscribed, so
            // nothing animates.
            if (Application.Current.MainWindow is MainWindow)
            {
                _viewModel = (Application.Current.MainWindow as MainWindow).NotificationClientViewModel;
                _viewModel.OnRunRemoveAnimationRequest += OnRunRemoveAnimationRequest;
                _viewModel.OnQuickNotificationAdded += OnQuickNotificationAdded;
                this.DataContext = _viewModel;
            }
        }

        private void OnQuickNotificationAdded(object sender, EventArgs e)
        {
            BaseNotification notification = sender as BaseNotification;
            if (notification != null)
            {
                // The container is found by position, so the item must already be in
                // QuickNotifications; if no FrameworkElement container comes back, no animation
                // runs and the item stays listed.
                int index = _viewModel.QuickNotifications.IndexOf(notification);
                FrameworkElement notificationGridView = NotificationItemsControl.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
                if (notificationGridView != null)
                {
                    Storyboard outStoryBoard = new Storyboard();
                    DoubleAnimation outAnimation = new DoubleAnimation(1, 0, new System.TimeSpan(0, 0, 0, 0, 250), FillBehavior.HoldEnd);

                    outAnimation.FillBehavior = FillBehavior.HoldEnd;
                    // The exit starts when the 250 ms entry ends and then waits 3.25 s, so an
                    // untouched notification begins leaving about 3.5 s after arrival and is
                    // removed at about 3.75 s.
                    outAnimation.BeginTime = new TimeSpan(0, 0, 0, 3, 250);

                    Storyboard.SetTargetProperty(outAnimation, new PropertyPath(OpacityProperty));

                    outStoryBoard.Children.Add(outAnimation);

                    // Adding 500 to the left margin and subtracting 500 from the right shifts the
                    // element 500 units right without changing its width.
                    ThicknessAnimation outThicknessAnimation = new ThicknessAnimation(new Thickness(0, 0, 0, 0), new Thickness(500, 0, -500, 0), new System.TimeSpan(0, 0, 0, 0, 250));
                    outThicknessAnimation.DecelerationRatio = 1;
                    outThicknessAnimation.FillBehavior = FillBehavior.HoldEnd;
                    outThicknessAnimation.BeginTime = new TimeSpan(0, 0, 0, 3, 250);


                    Storyboard.SetTargetProperty(outThicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));

                    outStoryBoard.Children.Add(outThicknessAnimation);


                    // Adicionar evento ao terminar o tempo de espera.
                    outStoryBoard.Completed += (a, b) =>
                    {
                        _viewModel.QuickNotifications.Remove(notification);
                    };

                    // Cancelar animação quando é feito um mouse over
                    notificationGridView.MouseEnter += (a, b) =>
                    {
                        // Stopping clears the exit animation's values, so the item stays fully
                        // visible while the pointer is over it.
                        outStoryBoard.Stop(notificationGridView);
                    };

                    // Retomar animação quando é feito mouse out.
                    notificationGridView.MouseLeave += (a, b) =>
                    {
                        // Begin restarts from the start, so leaving the item gives it a fresh 3.25
                        // s delay rather than resuming.
                        outStoryBoard.Begin(notificationGridView, true);
                    };


                    // Animação de entrada.
                    Storyboard inStoryBoard = new Storyboard();
                    DoubleAnimation inAnimation = new DoubleAnimation(0, 1, new System.TimeSpan(0, 0, 0, 0, 250));

                    Storyboard.SetTargetProperty(inAnimation, new PropertyPath(UserControl.OpacityProperty));

                    inStoryBoard.Children.Add(inAnimation);

                    // The entry starts 420 units to the right and transparent, then settles at
                    // zero margin in 250 ms.
                    ThicknessAnimation inThicknessAnimation = new ThicknessAnimation(new Thickness(420, 0, -420, 0), new Thickness(0, 0, 0, 0), new System.TimeSpan(0, 0, 0, 0, 250));
                    inThicknessAnimation.DecelerationRatio = 1;


                    Storyboard.SetTargetProperty(inThicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));

                    inStoryBoard.Children.Add(inThicknessAnimation);


                    // Adicionar evento ao terminar o tempo de espera.
                    inStoryBoard.Completed += (a, b) =>
                    {
                        outStoryBoard.Begin(notificationGridView, true);
                        // Removing the finished entry storyboard releases the values it holds,
                        // leaving opacity and margin to the exit storyboard.
                        inStoryBoard.Remove(notificationGridView);
                    };

                    // Storyboards are begun as controllable because Stop and Remove on the element
                    // only act on controllable storyboards.
                    inStoryBoard.Begin(notificationGridView, true);

                }
            }
        }




        private void OnRunRemoveAnimationRequest(object sender, EventArgs e)
        {
            // VALIDAR QUE É UMA NOTIFICAÇÃO
            if (sender is BaseNotification)
            {
                BaseNotification notification = sender as BaseNotification;
                int index = _viewModel.QuickNotifications.IndexOf(notification);

                FrameworkElement notificationGridView = NotificationItemsControl.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;

                if (notificationGridView != null)
                {
                    Storyboard outStoryBoard = new Storyboard();
                    // No delay here: opacity fades in 200 ms and the slide takes 250 ms, so
                    // Completed fires after 250 ms, when the longer child ends.
                    DoubleAnimation outAnimation = new DoubleAnimation(1, 0, new System.TimeSpan(0, 0, 0, 0, 200), FillBehavior.HoldEnd);

                    outAnimation.FillBehavior = FillBehavior.HoldEnd;

                    Storyboard.SetTargetProperty(outAnimation, new PropertyPath(OpacityProperty));

                    outStoryBoard.Children.Add(outAnimation);

                    ThicknessAnimation outThicknessAnimation = new ThicknessAnimation(new Thickness(0, 0, 0, 0), new Thickness(500, 0, -500, 0), new System.TimeSpan(0, 0, 0, 0, 250));
                    outThicknessAnimation.DecelerationRatio = 1;
                    outThicknessAnimation.FillBehavior = FillBehavior.HoldEnd;


                    Storyboard.SetTargetProperty(outThicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));

                    outStoryBoard.Children.Add(outThicknessAnimation);

                    // Adicionar evento ao terminar o tempo de espera.
                    outStoryBoard.Completed += (a, b) =>
                    {

                        // The item also leaves Notifications when present, unlike the timed exit,
                        // which only clears the quick list.
                        _viewModel.QuickNotifications.Remove(notification);

                        if (_viewModel.Notifications.Contains(notification))
                        {
                            _viewModel.Notifications.Remove(notification);
                        }


                    };

                    outStoryBoard.Begin(notificationGridView, true);
                }
            }

        }

    }
}
