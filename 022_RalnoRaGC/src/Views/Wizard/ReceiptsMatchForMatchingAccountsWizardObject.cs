using System;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The manual match step of the matching-accounts wizard (added and removed by the wizard
    /// around one entity): which of the entity's sales and purchase documents offset each other,
    /// and by how much.
    /// </summary>
    public class ReceiptsMatchForMatchingAccountsWizardObject : IWizardObject
    {
        public ReceiptsMatchForMatchingAccountsWizardObject(WizardBarItem barItem)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public IWizardSlide CreateNew()
        {
            return new ReceiptsMatchForMatchingAccountsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ReceiptsMatchForMatchingAccountsWizardSlide);
        }
    }
}
