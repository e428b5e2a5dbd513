using System;
using System.Collections.Generic;
using static RalnoRa.GC.Views.Wizard.ProductionOrders_From_NE_WizardManager;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The step of the production orders wizard that shows the composition (materials) of each
    /// chosen order's item, keyed as the chooser keys them.
    /// </summary>
    public class ProductionOrdersDetailsCompositionWizardObject : IWizardObject
    {
        public ProductionOrdersDetailsCompositionWizardObject(WizardBarItem barItem)
        {
            BarItem = barItem;
        }

        public Dictionary<string, POInfo> Data { get; set; }

        public IWizardSlide CreateNew()
        {
            return new ProductionOrdersDetailsCompositionWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ProductionOrdersDetailsCompositionWizardSlide);
        }

        /// <summary>The key is the bar item's.</summary>
        public string KeyId
        {
            get { return BarItem.KeyId; }
            set { }
        }

        public WizardBarItem BarItem { get; set; }
    }
}
