using System;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Holds the simple entity filter (type, group, salesman, zone) of its slide, and which entity types the slide offers.
    /// </summary>
    public class EntityFilterComposerWizardObject : IWizardObject
    {
        public EntityFilterComposerWizardObject(string keyId)
        {
            KeyId = keyId;
        }

        public IWizardSlide CreateNew()
        {
            return new EntityFilterComposerWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(EntityFilterComposerWizardSlide);
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public DevExpress.Data.Filtering.CriteriaOperator FilterCriteria { get; set; }

        public bool NotShowClient { get; set; }

        public bool NotShowSupplier { get; set; }
    }
}
