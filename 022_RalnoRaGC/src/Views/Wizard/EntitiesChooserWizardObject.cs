/*
 * Holds the settings for one wizard step built on a DevExpress grid: an entity list, a filter
 * criteria, column settings and a search-panel flag, keyed by its bar item's KeyId. CreateNew
 * passes this same object to each new EntitiesChooserWizardSlide, so every slide reads the
 * settings held here.
 */
using System;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.Wizard
{
    public class EntitiesChooserWizardObject : IWizardObject
    {
        private CriteriaOperator _filterCriteria;
        private Dictionary<string, int> _columnsToShow;
        private List<GridColumn> _columnsToAdd;
        /// <summary>
        /// KeyId is copied from barItem once, so later changes to the bar item's KeyId are not
        /// picked up; a null barItem throws here.
        /// </summary>
        public EntitiesChooserWizardObject(WizardBarItem barItem, string nextButtonText = null)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
            NextButtonText = nextButtonText;
        }
        public IWizardSlide CreateNew()
        {
            return new EntitiesChooserWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(EntitiesChooserWizardSlide);
        }

        public string KeyId { get; set; }
        public WizardBarItem BarItem { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// Set only by the constructor, and null when no text is passed.
        /// </summary>
        public string NextButtonText { get; private set; }
        public CriteriaOperator FilterCriteria { get => _filterCriteria; set => _filterCriteria = value; }
        public List<Entity> Entities { get; set; }
        public Dictionary<string, int> ColumnsToShow { get => _columnsToShow; set => _columnsToShow = value; }
        public List<GridColumn> ColumnsToAdd { get => _columnsToAdd; set => _columnsToAdd = value; }
        public bool ShowSearchPanel { get; set; }
    }
}
