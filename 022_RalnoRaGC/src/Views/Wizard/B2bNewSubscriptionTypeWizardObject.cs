using System;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>The B2B subscription wizard's first step: a public subscription (0) or one with a shared code (1).</summary>
    public class B2bNewSubscriptionTypeWizardObject : IWizardObject
    {
        public B2bNewSubscriptionTypeWizardObject(WizardBarItem barItem)
        {
            BarItem = barItem;
        }

        public IWizardSlide CreateNew()
        {
            return new B2bNewSubscriptionTypeWizardSlide(KeyId);
        }

        public Type GetSlideType()
        {
            return typeof(B2bNewSubscriptionTypeWizardSlide);
        }

        public string KeyId
        {
            get { return BarItem.KeyId; }
            set { }
        }

        public WizardBarItem BarItem { get; set; }
    }
}
