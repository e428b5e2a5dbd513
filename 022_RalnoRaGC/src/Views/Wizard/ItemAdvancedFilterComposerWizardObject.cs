/*
 * Holds a DevExpress filter criteria for a wizard step that composes advanced item filters.
 * CreateNew passes this object itself to the new slide, rather than copied values, so the slide
 * and the object share one instance and its FilterCriteria.
 */
using System;

namespace RalnoRa.GC.Views.Wizard
{
    public class ItemAdvancedFilterComposerWizardObject : IWizardObject
    {
        DevExpress.Data.Filtering.CriteriaOperator _filterCriteria;

        public ItemAdvancedFilterComposerWizardObject(WizardBarItem barItem)
            : this(barItem != null ? barItem.KeyId : "")
        {
            BarItem = barItem;
        }
        public ItemAdvancedFilterComposerWizardObject(string keyId)
        {
            KeyId = keyId;
        }
        public IWizardSlide CreateNew()
        {
            return new ItemAdvancedFilterComposerWizardSlide(this);
        }
        public Type GetSlideType()
        {
            return typeof(ItemAdvancedFilterComposerWizardSlide);
        }

        public string KeyId
        {
            get;
            set;
        }

        public WizardBarItem BarItem
        {
            get;
            set;
        }

        /// <summary>
        /// Starts null until something assigns a criteria.
        /// </summary>
        public DevExpress.Data.Filtering.CriteriaOperator FilterCriteria
        {
            get
            {
                return _filterCriteria;
            }

            set
            {
                _filterCriteria = value;
            }
        }
    }
}
