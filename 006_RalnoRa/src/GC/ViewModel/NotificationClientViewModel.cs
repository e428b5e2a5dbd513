using System;
using System.Collections.ObjectModel;
using System.Threading;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.ViewModel
{
    /// <summary>
    /// The back office's notifications panel, registered with NotificationManager by the main
    /// window: every notification the terminal receives is listed; while the panel is closed it
    /// also pops up in the quick list. A dismissed notification asks the views to take it away
    /// (they remove it from both lists once their animation ends). Notifications may arrive on
    /// any thread: the lists change on the thread that created the panel.
    /// </summary>
    public class NotificationClientViewModel : BindableBase, INotificationClient
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private bool _isOpen;

        public EventHandler<EventArgs> OnQuickNotificationAdded;
        public EventHandler<EventArgs> OnRunRemoveAnimationRequest;

        public Guid Id { get; } = Guid.NewGuid();

        public ObservableCollection<BaseNotification> Notifications { get; } = new ObservableCollection<BaseNotification>();

        public ObservableCollection<BaseNotification> QuickNotifications { get; } = new ObservableCollection<BaseNotification>();

        /// <summary>The full panel is shown (no quick pop-ups meanwhile).</summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set { _isOpen = value; RaisePropertyChanged("IsOpen"); }
        }

        public void OnNewNotification(BaseNotification notification)
        {
            Run(() =>
            {
                Notifications.Add(notification);
                if (!_isOpen)
                {
                    QuickNotifications.Add(notification);
                    OnQuickNotificationAdded?.Invoke(notification, EventArgs.Empty);
                }
            });
        }

        public void OnDismissNotification(BaseNotification notification)
        {
            Run(() => OnRunRemoveAnimationRequest?.Invoke(notification, EventArgs.Empty));
        }

        private void Run(Action action)
        {
            if (_context == null || _context == SynchronizationContext.Current)
                action();
            else
                _context.Post(x => action(), null);
        }
    }
}
