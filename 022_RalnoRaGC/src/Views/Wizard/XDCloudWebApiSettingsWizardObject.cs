using System;
using RalnoRa.Business.XDCloud;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The account step of the XD Cloud web API wizard: the store's cloud settings (its account,
    /// password and store name; under a main store, that store's account and password), checked
    /// against the cloud through the manager before the step is left.
    /// </summary>
    public class XDCloudWebApiSettingsWizardObject : IWizardObject
    {
        public XDCloudWebApiSettingsWizardObject(WizardBarItem barItem)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public bool NotHasAccount { get; set; }

        public RalnoRa.Entities.XDCloud Settings { get; set; }

        public XDCloudManager SettingsManager { get; set; }

        /// <summary>The store joins under a main store's account (its account and password are asked).</summary>
        public bool UseMainStore { get; set; }

        /// <summary>The account already set up is kept (its password is checked).</summary>
        public bool ConfigureExisting { get; set; }

        /// <summary>
        /// The settings can be sent: a password and a store name, the main store's account known to
        /// the cloud when joining under it, the store's account known to it when keeping it.
        /// </summary>
        public bool IsValid()
        {
            if (Settings == null || string.IsNullOrEmpty(Settings.Pass) || string.IsNullOrEmpty(Settings.Store))
                return false;
            if (UseMainStore)
            {
                Settings.MainStoreConnect = true;
                return SettingsManager != null && SettingsManager.ValidateMainStoreAccount(Settings);
            }
            Settings.MainStoreConnect = false;
            return !ConfigureExisting || (SettingsManager != null && SettingsManager.ValidateStoreAccount(Settings));
        }

        public IWizardSlide CreateNew()
        {
            return new XDCloudWebApiSettingsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(XDCloudWebApiSettingsWizardSlide);
        }
    }
}
