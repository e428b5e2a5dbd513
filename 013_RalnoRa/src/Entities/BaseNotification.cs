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

        public void Dismiss()
        {
            Dismissed?.Invoke(this, EventArgs.Empty);
        }
    }
}
