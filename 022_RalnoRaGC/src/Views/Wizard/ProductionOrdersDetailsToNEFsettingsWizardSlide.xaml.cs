using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>The settings step of the purchase orders (NEF) wizard; its result is the settings object.</summary>
    public partial class ProductionOrdersDetailsToNEFsettingsWizardSlide : UserControl, IWizardSlide
    {
        private readonly ProductionOrdersDetailsToNEFsettingsWizardObject _obj;

        public ProductionOrdersDetailsToNEFsettingsWizardSlide(ProductionOrdersDetailsToNEFsettingsWizardObject obj)
        {
            _obj = obj;
            KeyId = obj.KeyId;
            InitializeComponent();
        }

        public ProductionOrdersDetailsToNEFsettingsWizardObject Obj { get { return _obj; } }

        public List<ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode> QuantityCalcModes
        {
            get { return Enum.GetValues(typeof(ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode)).Cast<ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode>().ToList(); }
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }
        public string NextButtonText { get { return null; } }
        public object Result { get { return _obj; } }
        public List<Button> ExtraButtons { get { return null; } }

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        /// <summary>The orders need a series and a document type.</summary>
        public bool CanNavigateNextSlide()
        {
            if (_obj.DocumentSerie != null && _obj.DocumentType != null)
                return true;
            MessageDispatcher.Show(Language.Translate(44645), Language.Translate(33461));
            return false;
        }
    }
}
