/*
 * Wraps an XDTaskSchedulerChooserObject as a WPF wizard slide and hands the object's view model
 * back as the slide's Result. Navigation checks call the object's ValidateFieldRequest delegate on
 * both combo boxes and then read their validation flags. Moving forward also needs at least one
 * frequency checked in the view model. Editor value changes go through the same validation path.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    public partial class XDTaskSchedulerChooserSlide : UserControl, IWizardSlide
    {
        private XDTaskSchedulerChooserObject _obj;

        public XDTaskSchedulerChooserSlide(XDTaskSchedulerChooserObject obj)
        {
            _obj = obj;
            InitializeComponent();
        }

        /// <summary>
        /// The setter ignores any value, so KeyId always reflects the wrapped object.
        /// </summary>
        public string KeyId { get { return _obj.KeyId; } set { } }

        public XDTaskSchedulerChooserObject Obj
        {
            get
            {
                return _obj;
            }
        }

        public string NextButtonText
        {
            get
            {
                return null; // default
            }
        }

        public object Result
        {
            get
            {
                return _obj.ViewModel;
            }
        }

        public List<Button> ExtraButtons
        {
            get
            {
                return null; // no extra buttons
            }
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        /// <summary>
        /// Validation runs first so that HasValidationError reflects the current selections rather
        /// than stale state.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            Validate(TaskOptionsCombox, null);
            Validate(RecoveryOptionCombox, null);
            return !TaskOptionsCombox.HasValidationError && !RecoveryOptionCombox.HasValidationError && _obj.ViewModel.IsAnyFrequencyChecked();
        }

        /// <summary>
        /// Same combo checks as moving forward, but without the frequency requirement, so the user
        /// can go back before choosing a frequency.
        /// </summary>
        public bool CanNavigatePreviousSlide()
        {
            Validate(TaskOptionsCombox, null);
            Validate(RecoveryOptionCombox, null);
            return !TaskOptionsCombox.HasValidationError && !RecoveryOptionCombox.HasValidationError;
        }

        public void SlideLoaded()
        {

        }

        public void SlideUnLoaded()
        {

        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            // With no handler assigned, nothing is validated and the combo flags keep their
            // earlier state.
            _obj.ValidateFieldRequest?.Invoke(sender, e);

        }
        /// <summary>
        /// The change args are passed on as RoutedEventArgs, so the handler sees the same signature
        /// as the navigation calls, which pass null.
        /// </summary>
        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }
     }
}
