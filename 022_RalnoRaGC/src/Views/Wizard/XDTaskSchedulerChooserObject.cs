using System;
using System.Windows;
using RalnoRa.GC.ViewModel;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Page object for the first page of the task scheduler wizard: the kind of task, its frequency,
    /// recovery option and whether it is active. ValidateFieldRequest is assigned by the wizard.
    /// </summary>
    public class XDTaskSchedulerChooserObject : IWizardObject
    {
        public EventHandler<RoutedEventArgs> ValidateFieldRequest;

        public XDTaskSchedulerChooserObject(string keyId, XDTaskSchedulerViewModel viewModel)
        {
            KeyId = keyId;
            ViewModel = viewModel;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public XDTaskSchedulerViewModel ViewModel { get; }

        public IWizardSlide CreateNew()
        {
            return new XDTaskSchedulerChooserSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(XDTaskSchedulerChooserSlide);
        }
    }
}
