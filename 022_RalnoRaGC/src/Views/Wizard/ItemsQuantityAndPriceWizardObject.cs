/*
 * Holds the settings for the quantity-and-price step: key, bar item, display mode and optional
 * next-button text. CreateNew builds an ItemsQuantityAndPriceWizardSlide around this same
 * instance. The caller sets the item lines, caption and search-panel flag for that slide.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    public class ItemsQuantityAndPriceWizardObject : IWizardObject
    {
        public ItemsQuantityAndPriceWizardObject(WizardBarItem barItem, ItemsQuantityAndPriceWizardSlide.Show show, string nextButtonText = null)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
            Show = show;
            NextButtonText = nextButtonText;
        }

        public IWizardSlide CreateNew()
        {
            return new ItemsQuantityAndPriceWizardSlide(this);
        }


        public Type GetSlideType()
        {
            return typeof(ItemsQuantityAndPriceWizardSlide);
        }


        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public string Caption { get; set; }

        public string NextButtonText
        {
            get; private set;
        }
        public List<ItemDetailImport> Items { get; set; }

        public bool ShowSearchPanel { get; set; }

        /// <summary>
        /// The mode type is declared by the slide class itself; the constructor sets it and it can
        /// be changed later.
        /// </summary>
        public ItemsQuantityAndPriceWizardSlide.Show Show { get; set; }
    }
}
