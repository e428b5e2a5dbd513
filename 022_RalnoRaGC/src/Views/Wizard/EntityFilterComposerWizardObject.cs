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

        /// <summary>The slide's advanced-filter link, handed on to the wizard that opens the advanced filter.</summary>
        public event EventHandler RequestAdvancedFilter;

        public IWizardSlide CreateNew()
        {
            var slide = new EntityFilterComposerWizardSlide(this);
            slide.RequestAdvancedFilter += (sender, e) => RequestAdvancedFilter?.Invoke(sender, e);
            return slide;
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
