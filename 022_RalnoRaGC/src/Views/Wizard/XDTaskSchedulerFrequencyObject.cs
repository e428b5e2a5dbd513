/*
 * Holds the state behind the frequency slide of the task scheduler wizard and shares a view model
 * with the other wizard steps. CreateNew builds an XDTaskSchedulerFrequencySlide around this
 * instance. IsWeeklyOrMonthly and GroupTitle raise PropertyChanged so that bound controls update.
 * ValidateFieldRequest is a plain delegate that a caller can invoke to ask for field validation.
 */
using System;
using System.ComponentModel;
using System.Windows;
using RalnoRa.GC.ViewModel;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    public class XDTaskSchedulerFrequencyObject : IWizardObject, INotifyPropertyChanged
    {
        private XDTaskSchedulerViewModel _viewModel;
        private bool _isWeeklyOrMonthly;
        private string _groupTitle;

        /// <summary>
        /// This is a public field rather than an event, so any holder can replace or invoke it. A
        /// null value means no validation handler.
        /// </summary>
        public EventHandler<RoutedEventArgs> ValidateFieldRequest;

        public string KeyId { get; set; }

        /// <summary>
        /// A fixed DateTime.MaxValue exposed as a property so it can be bound or compared against.
        /// </summary>
        public DateTime NullEndDate
        {
            get { return DateTime.MaxValue; }
        }

        public WizardBarItem BarItem { get; set; }

        public XDTaskSchedulerViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public string SlideTitle
        {
            // Joins the translated text and the selected task's name with " - ". It throws if
            // SelectedTask is null.
            get { return Language.Translate(46147) + " - " + _viewModel.SelectedTask.TaskName; }
        }

        /// <summary>
        /// A null barItem gives an empty KeyId and leaves BarItem null.
        /// </summary>
        public XDTaskSchedulerFrequencyObject(WizardBarItem barItem, XDTaskSchedulerViewModel viewModel)
            : this(barItem != null ? barItem.KeyId : "", viewModel)
        {
            BarItem = barItem;
        }

        public XDTaskSchedulerFrequencyObject(string keyId, XDTaskSchedulerViewModel viewModel)
        {
            KeyId = keyId;
            _viewModel = viewModel;
        }

        public IWizardSlide CreateNew()
        {
            return new XDTaskSchedulerFrequencySlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(XDTaskSchedulerFrequencySlide);
        }

        public bool IsWeeklyOrMonthly
        {
            get
            {
                return _isWeeklyOrMonthly;
            }
            set
            {
                _isWeeklyOrMonthly = value;
                // The notification fires on every assignment, even when the value is unchanged.
                RaisePropertyChanged("IsWeeklyOrMonthly");
            }
        }

        public string GroupTitle
        {
            get
            {
                return _groupTitle;
            }
            set
            {
                _groupTitle = value;
                RaisePropertyChanged("GroupTitle");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
