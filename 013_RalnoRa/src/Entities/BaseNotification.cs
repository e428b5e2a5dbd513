using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A notification shown to the users of the POS; persistent ones stay until dismissed.
    /// </summary>
    public class BaseNotification : RalnoRa.Framework.BindableBase
    {
        public event EventHandler Dismissed;

        public bool IsPersistent { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>When the notification was made; a received one keeps its sender's.</summary>
        public DateTime CreationDate { get; set; } = DateTime.Now;

        /// <summary>The time since it was made, as the notification lists show it (as DeliveryBE.ElapsedTime).</summary>
        public string TimeSinceString => DateTime.Now.Subtract(CreationDate).TotalMinutes.ToString("0") + "min.";

        public void Dismiss()
        {
            Dismissed?.Invoke(this, EventArgs.Empty);
        }
    }
}
