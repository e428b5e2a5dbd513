/*
 * Pairs a notification-settings slide object with its slide control for the task scheduler wizard.
 * The object holds the key, bar item, shared view model and a field-validation callback, and it
 * builds the slide. The slide shows the SMS group only when SMS is installed. Before allowing the
 * next step, it validates the e-mail, phone and notify-option editors through that callback.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpf.Editors;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.ViewModel;

namespace RalnoRa.GC.Views.Wizard
{
    public class XDTaskSchedulerNotifySettingsObject : IWizardObject, INotifyPropertyChanged
    {
        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        /// <summary>
        /// Set only through the constructor and exposed read-only, so both classes work on the same
        /// view model instance.
        /// </summary>
        XDTaskSchedulerViewModel _viewModel;

        /// <summary>
        /// Invoked by the slide with the editor to validate; when it is null, validation requests
        /// do nothing.
        /// </summary>
        public EventHandler<RoutedEventArgs> ValidateFieldRequest;

        public event PropertyChangedEventHandler PropertyChanged; 
        public XDTaskSchedulerViewModel ViewModel
        {
            get{ return _viewModel; }
        }

        /// <summary>
        /// A null bar item gives an empty KeyId; BarItem is set after the chained constructor runs.
        /// </summary>
        public XDTaskSchedulerNotifySettingsObject(WizardBarItem barItem, XDTaskSchedulerViewModel viewModel)
            : this(barItem == null ? "" : barItem.KeyId, viewModel)
        {
            this.BarItem = barItem;
        }
        public XDTaskSchedulerNotifySettingsObject(string keyId, XDTaskSchedulerViewModel viewModel)
        {
            this.KeyId = keyId;
            this._viewModel = viewModel;
        }

        public IWizardSlide CreateNew()
        {
            return new XDTaskSchedulerNotifySettingsSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(XDTaskSchedulerNotifySettingsSlide);
        }

        public string SlideTitle
        {
            get
            {
                // Needs SelectedTask to be non-null, since its TaskName is appended to the
                // translated heading.
                return RalnoRa.Utils.Localization.Language.Translate(46321) + " - " + this._viewModel.SelectedTask.TaskName;
            }
        }

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public partial class XDTaskSchedulerNotifySettingsSlide : UserControl, IWizardSlide
    {
        private XDTaskSchedulerNotifySettingsObject _obj;
        public XDTaskSchedulerNotifySettingsSlide(XDTaskSchedulerNotifySettingsObject obj)
        {
            _obj = obj;
            InitializeComponent();

            // Visibility is fixed once at construction, so a later change to IsSmsInstalled does
            // not update it.
            SmsGroup.Visibility = (_obj.ViewModel.IsSmsInstalled) ? Visibility.Visible : Visibility.Collapsed;
        }

        public string KeyId
        {
            get
            {
                return _obj.KeyId;
            }
            set
            {
                // do nothing
            }
        }

        public string NextButtonText
        {
            get { return string.Empty; }
        }

        public object Result { get { return this._obj.ViewModel; } }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public XDTaskSchedulerNotifySettingsObject Obj
        {
            get
            {
                return this._obj;
            }
        }

        public bool CanNavigateNextSlide()
        {
            // All four editors are validated before any result is read, so each one shows its own
            // error instead of stopping at the first failure.
            this.Validate(EmailToNotify, null);
            this.Validate(EmailCombox, null);
            this.Validate(PhoneNumber, null);
            this.Validate(NotifyOption, null);

            return (!this.EmailToNotify.HasValidationError
                    && !this.EmailCombox.HasValidationError
                    && !this.PhoneNumber.HasValidationError
                    && !this.NotifyOption.HasValidationError);
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public void SlideLoaded()
        {
            // Raising SlideTitle on load refreshes the heading with the currently selected task's
            // name.
            this._obj.RaisePropertyChanged("SlideTitle");
        }

        public void SlideUnLoaded()
        {

        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            if (this._obj.ValidateFieldRequest != null)
            {
                this._obj.ValidateFieldRequest(sender, e);
            }
        }

        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            this.Validate(sender, e);
        }
    }

}
