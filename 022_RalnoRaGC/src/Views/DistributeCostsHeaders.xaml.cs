namespace RalnoRa.GC.Views
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using RalnoRa.GC.Views.Wizard;
    using static RalnoRa.Utils.Localization;

    /// <summary>
    /// The documents of a cost distribution with the cost each takes (DistributeCostsHeadersObject);
    /// Details opens the selected document's lines.
    /// </summary>
    public partial class DistributeCostsHeaders : UserControl, IWizardSlide
    {
        private readonly DistributeCostsHeadersObject _dataContext;

        public DistributeCostsHeaders(string keyId, DistributeCostsHeadersObject dataContext)
        {
            KeyId = keyId;
            DataContext = _dataContext = dataContext;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => Language.Translate(40451);

        public object Result => _dataContext;

        public List<Button> ExtraButtons => null;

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

        public bool CanNavigateNextSlide()
        {
            return _dataContext.IsValid();
        }

        private void btDetails_Click(object sender, RoutedEventArgs e)
        {
            _dataContext.OpenDetails();
        }
    }
}
