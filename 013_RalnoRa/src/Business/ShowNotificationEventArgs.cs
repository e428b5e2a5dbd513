/*
 * EventArgs with a flag that tells handlers whether to show a notification, plus an icon path.
 * Both are read-only after construction.
 */
using System;

namespace RalnoRa.Business
{
    public class ShowNotificationEventArgs : EventArgs
    {
        
        public bool ShowNotification { get; }
        public string IconPath { get; }

        public ShowNotificationEventArgs(bool showNotification, string iconPath)
        {
            this.ShowNotification = showNotification;
            this.IconPath = iconPath;
        }
    }
}
