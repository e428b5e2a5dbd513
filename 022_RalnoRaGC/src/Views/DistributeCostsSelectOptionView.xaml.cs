/*
 * A wizard slide for choosing how costs are distributed, bound to a
 * DistributeCostsSelectOptionObject. It returns the chosen SelectOption as its Result and lets the
 * object's IsValid decide whether to advance; that method shows its own warning when it fails.
 * Going back is always allowed, and the load and unload hooks do nothing.
 */
namespace RalnoRa.GC.Views {
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using RalnoRa.GC.Views.Wizard;

    /// <summary>
    /// Slide for the distribute cost wizard.
    /// </summary>
    public partial class DistributeCostsSelectOptionView : UserControl, IWizardSlide {
        private string _keyId;
        private DistributeCostsSelectOptionObject _dataContext;

        public DistributeCostsSelectOptionView(string keyId, DistributeCostsSelectOptionObject dataContext) {
            this._keyId = keyId;

            this.DataContext = this._dataContext = dataContext;

            InitializeComponent();
        }

        #region IWizardSlide Members

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId {
            get { return _keyId; }
            set { this._keyId = value; }
        }

        public object Result {
            get { return _dataContext.SelectOption; }
        }

        public string NextButtonText {
            get { return null; }
        }

        public List<Button> ExtraButtons {
            get { return null; }
        }

        public bool CanNavigateNextSlide() {
            // IsValid fails only when the option value is negative, and it shows the warning
            // itself, so this slide has no error panel.
            return _dataContext.IsValid();
        }

        public bool CanNavigatePreviousSlide() {
            return true;
        }

        public void SlideLoaded() {

        }

        public void SlideUnLoaded() {

        }

        #endregion
    }
}
