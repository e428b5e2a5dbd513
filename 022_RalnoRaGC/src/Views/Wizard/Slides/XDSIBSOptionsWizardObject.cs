using System;
using static RalnoRa.GC.Views.Wizard.Managers.XDSIBSWizardManager;

namespace RalnoRa.GC.Views.Wizard.Slides
{
    /// <summary>
    /// The first step of the SIBS wizard: the account kind (settings.XDSIBSType: 0 a new account,
    /// 1 an existing one, 2 a forgotten password); a new account is offered only while the
    /// business has none (NotHasAccount).
    /// </summary>
    public class XDSIBSOptionsWizardObject : IWizardObject
    {
        public XDSIBSOptionsWizardObject(WizardBarItem barItem, SIBSSettings settings)
        {
            BarItem = barItem;
            KeyId = barItem?.KeyId ?? string.Empty;
            Settings = settings;
        }

        public SIBSSettings Settings { get; private set; }

        public bool NotHasAccount { get; set; }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public IWizardSlide CreateNew()
        {
            return new XDSIBSOptionsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(XDSIBSOptionsWizardSlide);
        }
    }
}
