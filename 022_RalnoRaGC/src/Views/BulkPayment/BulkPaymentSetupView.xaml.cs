/*
 * Wizard slide for the bulk payment setup step, bound to the BulkPaymentSetupObject it is given
 * and returning that same object as Result. Moving forward or back is allowed only when the
 * object's IsValid passes, and a failed check shows a warning first.
 */
using System;
using System.Windows.Controls;

using RalnoRa.GC.Views.Wizard;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.BulkPayment
{
    /// <summary>
    /// Interaction logic for BulkPaymentSetupView.xaml
    /// </summary>
    public partial class BulkPaymentSetupView : UserControl, IWizardSlide
    {
        string _keyId = null;
        BulkPaymentSetupObject _dataContext;
        public BulkPaymentSetupView(string keyId, BulkPaymentSetupObject dataContext)
        {
            this._keyId = keyId;

            // The DataContext is assigned before InitializeComponent runs, and the same object is
            // kept for Result and validation.
            this.DataContext = _dataContext = dataContext;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        public object Result
        {
            get { return _dataContext; }
        }

        public string NextButtonText
        {
            get { return null; }
        }

        public System.Collections.Generic.List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
        }

        /// <summary>
        /// Going back is also blocked until the step's input is valid.
        /// </summary>
        public bool CanNavigatePreviousSlide()
        {
            return _dataContext.IsValid();
        }

        public bool CanNavigateNextSlide()
        {
            return _dataContext.IsValid();
        }
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

    }
}
