using System;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>The B2B subscription wizard's step for a subscription with a shared code: the customer and the code.</summary>
    public class B2bNewSubscriptionBySharedCodeWizardObject : IWizardObject
    {
        public B2bNewSubscriptionBySharedCodeWizardObject(WizardBarItem barItem)
        {
            BarItem = barItem;
        }

        public IWizardSlide CreateNew()
        {
            return new B2bNewSubscriptionBySharedCodeWizardSlide(KeyId);
        }

        public Type GetSlideType()
        {
            return typeof(B2bNewSubscriptionBySharedCodeWizardSlide);
        }

        public string KeyId
        {
            get { return BarItem.KeyId; }
            set { }
        }

        public WizardBarItem BarItem { get; set; }
    }
}
