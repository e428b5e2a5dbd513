using System;
using System.Collections.Generic;
using static RalnoRa.GC.Views.Wizard.ProductionOrdersDetails_To_NEF_WizardManager;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The step of the purchase orders (NEF) wizard where each material needed is given the
    /// supplier(s) to order it from, with the quantity the chosen calculation gives.
    /// </summary>
    public class DetailsBySupplierChooserWizardObject : IWizardObject
    {
        public DetailsBySupplierChooserWizardObject(WizardBarItem barItem, Dictionary<string, ItemExtraInfo> items)
        {
            BarItem = barItem;
            Items = items;
        }

        /// <summary>The materials needed, by ItemExtraInfo.Id.</summary>
        public Dictionary<string, ItemExtraInfo> Items { get; private set; }

        public ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode QuantityCalc { get; set; }

        public IWizardSlide CreateNew()
        {
            return new DetailsBySupplierChooserWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(DetailsBySupplierChooserWizardSlide);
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
