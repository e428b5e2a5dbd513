/*
 * Holds the key, bar item and view model for the application-options slide, and builds a new
 * AplicationOptionSlide bound to itself when asked. The wizard attaches its field validator to
 * ValidateFieldRequest, and the slide invokes it when an editor's value changes.
 */
using RENRELOR.MultiCompany.ViewModel;
using RENRELOR.MultiCompany.Views.Wizard;
using RalnoRa.GC.Views.Wizard;
using System;
using System.Windows;

namespace RENRELOR.MultiCompany.Views
{
    public class AplicationOptionSlideObject : IWizardObject
    {
        readonly CompanyViewModel _viewModel;
        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public CompanyViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        public IWizardSlide CreateNew()
        {
            return new AplicationOptionSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(AplicationOptionSlide);
        }

        /// <summary>
        /// A null bar item gives an empty KeyId and leaves BarItem null.
        /// </summary>
        public AplicationOptionSlideObject(WizardBarItem barItem, CompanyViewModel viewModel) : this(barItem != null ? barItem.KeyId : "", viewModel)
        {
            BarItem = barItem;
        }
        public AplicationOptionSlideObject(string keyId, CompanyViewModel viewModel)
        {
            KeyId = keyId;
            _viewModel = viewModel;
        }

        public EventHandler<RoutedEventArgs> ValidateFieldRequest;
    }
}
