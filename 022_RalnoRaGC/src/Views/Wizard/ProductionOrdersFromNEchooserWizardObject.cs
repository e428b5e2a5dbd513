using System;
using System.Collections.Generic;
using static RalnoRa.GC.Views.Wizard.ProductionOrders_From_NE_WizardManager;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The step of the production orders wizard where the orders to make are chosen: one per item
    /// and attribute of the order lines, with the lines it takes on.
    /// </summary>
    public class ProductionOrdersFromNEchooserWizardObject : IWizardObject
    {
        public ProductionOrdersFromNEchooserWizardObject(WizardBarItem barItem, List<POSettings> productionOrders)
        {
            BarItem = barItem;
            ProductionOrders = productionOrders;
        }

        public List<POSettings> ProductionOrders { get; private set; }

        public IWizardSlide CreateNew()
        {
            return new ProductionOrdersFromNEchooserWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ProductionOrdersFromNEchooserWizardSlide);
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
