using System;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The advanced filter step of the entity wizards (a filter over any of the entity's columns); the slide starts
    /// from FilterCriteria, the criteria the simple filter step handed on.
    /// </summary>
    public class EntityAdvancedFilterComposerWizardObject : IWizardObject
    {
        public EntityAdvancedFilterComposerWizardObject(string keyId)
        {
            KeyId = keyId;
        }

        public IWizardSlide CreateNew()
        {
            return new EntityAdvancedFilterComposerWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(EntityAdvancedFilterComposerWizardSlide);
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public DevExpress.Data.Filtering.CriteriaOperator FilterCriteria { get; set; }

        /// <summary>The wizard is for customers only (as the simple filter step's flag); kept for the wizard.</summary>
        public bool NotShowSupplier { get; set; }
    }
}
