using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Shows the composition of each chosen order's item (a CompositeInfoUC each, made by the
    /// GenerateCompositeControlConverter, which keeps it on the order for the generation).
    /// </summary>
    public partial class ProductionOrdersDetailsCompositionWizardSlide : UserControl, IWizardSlide
    {
        private readonly ProductionOrdersDetailsCompositionWizardObject _obj;

        public ProductionOrdersDetailsCompositionWizardSlide(ProductionOrdersDetailsCompositionWizardObject obj)
        {
            _obj = obj;
            KeyId = obj.KeyId;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }
        public string NextButtonText { get { return null; } }
        public object Result { get { return _obj.Data; } }
        public List<Button> ExtraButtons { get { return null; } }

        /// <summary>The orders are shown as the chooser left them on entering the step.</summary>
        public void SlideLoaded()
        {
            Compositions.ItemsSource = _obj.Data?.Values.ToList();
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            return _obj.Data != null && _obj.Data.Count > 0;
        }
    }
}
