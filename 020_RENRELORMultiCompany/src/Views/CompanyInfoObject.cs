/*
 * Holds the key, bar item and view model for the company-details slide, and creates
 * CompanyInfoSlide instances that read them back. ValidateFieldRequest carries the wizard's field
 * validator to the slide, which calls it for each editor it checks.
 */
using RENRELOR.MultiCompany.ViewModel;
using RENRELOR.MultiCompany.Views.Wizard;
using RalnoRa.GC.Views.Wizard;
using System;
using System.Windows;

namespace RENRELOR.MultiCompany.Views
{
    public class CompanyInfoObject : IWizardObject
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
            return new CompanyInfoSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(CompanyInfoSlide);
        }

        /// <summary>
        /// Passing a null bar item gives an empty KeyId and no BarItem.
        /// </summary>
        public CompanyInfoObject(WizardBarItem barItem, CompanyViewModel viewModel) : this(barItem != null ? barItem.KeyId : "", viewModel)
        {
            BarItem = barItem;
        }
        public CompanyInfoObject(string keyId, CompanyViewModel viewModel)
        {
            KeyId = keyId;
            _viewModel = viewModel;
        }

        public EventHandler<RoutedEventArgs> ValidateFieldRequest;
    }
}
