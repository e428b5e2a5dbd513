/*
 * Holds one wizard bar step: a key, a title, an optional description and an enabled flag. Only
 * IsEnabled raises a change notification, so bound UI updates when the enabled state changes but
 * not when the text properties change.
 */
using System;

namespace RalnoRa.GC.Views.Wizard
{
    public class WizardBarItem : RalnoRa.Framework.BindableBase
    {
        /// <summary>
        /// Leaves both Title and Description null.
        /// </summary>
        public WizardBarItem(String keyId) : this(keyId, null) { }

        public WizardBarItem(String keyId, String title, String description = null)
        {
            this.KeyId = keyId;
            this.Title = title;
            this.Description = description;
        }

        public String KeyId { get; set; }

        public String Title { get; set; }

        public String Description { get; set; }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; this.RaisePropertyChanged("IsEnabled"); }
        }
    }
}
