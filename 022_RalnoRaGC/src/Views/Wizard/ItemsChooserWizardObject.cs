/*
 * Holds the settings for the item-chooser step. The constructor takes the key and the bar item
 * from a WizardBarItem, and CreateNew builds an ItemsChooserWizardSlide around this same instance.
 * That slide reads the caption, search-panel flag, document type and column settings when it is
 * constructed. It reads the filter and Items each time it loads, so the caller sets these before
 * the step is shown.
 */
using System;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    public class ItemsChooserWizardObject : IWizardObject
    {

        private CriteriaOperator _filterCriteria;
        /// <summary>
        /// Maps a grid field name to a column width; only the listed fields become visible, and a
        /// width of 0 keeps the grid's default width.
        /// </summary>
        private Dictionary<string, int> _columnsToShow;
        /// <summary>
        /// Ready-made grid columns that the slide appends after the columns it generates itself.
        /// </summary>
        private List<GridColumn> _columnsToAdd;

        public ItemsChooserWizardObject(WizardBarItem barItem, string nextButtonText = null)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
            // May be null; the slide passes this value through unchanged as its next-button text.
            NextButtonText = nextButtonText;
        }

        public IWizardSlide CreateNew()
        {
            return new ItemsChooserWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ItemsChooserWizardSlide);
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public string Caption { get; set; }

        public string NextButtonText
        {
            get; private set;
        }

        public CriteriaOperator FilterCriteria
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

        /// <summary>
        /// When set, the slide shows this list instead of the stock-controlled items it builds from
        /// the global list.
        /// </summary>
        public List<ItemBE> Items { get; set; }

        public Dictionary<string, int> ColumnsToShow
        {
            get
            {
                return _columnsToShow;
            }
            set
            {
                _columnsToShow = value;
            }
        }

        public List<GridColumn> ColumnsToAdd
        {
            get
            {
                return _columnsToAdd;
            }
            set
            {
                _columnsToAdd = value;
            }
        }

        public bool ShowSearchPanel { get; set; }

        public EDocumentType DocumentType { get; set; }
    }
}
