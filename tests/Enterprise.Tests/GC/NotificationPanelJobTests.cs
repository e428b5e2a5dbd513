using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.GC.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's notifications panel (NotificationClientViewModel, registered as the main
    /// window registers it): a notification the terminal receives is listed and pops up while the
    /// panel is closed, not while it is open; once dismissed, the views are asked to take it away.
    /// </summary>
    public class NotificationPanelJobTests
    {
        [Fact]
        public void AReceivedNotificationIsListedAndTakenAwayWhenDismissed()
        {
            var panel = new NotificationClientViewModel();
            var removed = new List<object>();
            panel.OnRunRemoveAnimationRequest += (sender, e) => removed.Add(sender);
            NotificationManager.RegisterClient(panel);
            try
            {
                var first = new BaseNotification();
                NotificationManager.InternalNotify(first);
                Assert.Contains(first, panel.Notifications);
                Assert.Contains(first, panel.QuickNotifications);

                panel.IsOpen = true;
                var second = new BaseNotification();
                NotificationManager.InternalNotify(second);
                Assert.Equal(2, panel.Notifications.Count);
                Assert.DoesNotContain(second, panel.QuickNotifications);

                first.Dismiss();
                Assert.Equal(new object[] { first }, removed);
            }
            finally
            {
                NotificationManager.UnregisterClient(panel);
            }
        }
    }
}
