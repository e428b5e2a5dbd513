/*
 * Builds the company registration wizard as four bar items and four slide objects that share one
 * CompanyViewModel, in the order licence, company data, startup options and server. Each slide
 * object's ValidateFieldRequest is wired to one handler, which asks the view model's
 * IDataErrorInfo indexer about the sending editor and shows or clears the error on it. Finishing
 * runs the current slide's forward check, and on the server slide it saves only after that check
 * passes.
 */
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.XtraEditors.DXErrorProvider;
using RENRELOR.MultiCompany.ViewModel;
using RENRELOR.MultiCompany.Views.Wizard;
using RalnoRa.GC.Views.Wizard;


namespace RENRELOR.MultiCompany.Views.Wizard
{
    public class MultiCompanyWizar : WizardManager
    {
        readonly string _title;
        readonly CompanyViewModel _viewModel;
        public MultiCompanyWizar(CompanyViewModel viewModel) {
            
            _viewModel = viewModel;
            if(_viewModel.IsNew)
                _title = "Cadastrar empresa";
            else
                _title = "Editar dados da empresa";

            // bar items
            BarItems.Add(new WizardBarItem("licenceInfo", "Carregar licença", null));
            BarItems.Add(new WizardBarItem("companyInfo", "Criar dados empresariais", null));
            BarItems.Add(new WizardBarItem("appOptions", "Opções de arranque", null));
            BarItems.Add(new WizardBarItem("serverInfo", "Configurar servidor", null));

            // items iteration
            int itemIterationIndex = 0;

            // licence info
            ObjectsList.Add(new UploadCompanySlideObject(BarItems[itemIterationIndex++], _viewModel));

            // company info
            ObjectsList.Add(new CompanyInfoObject(BarItems[itemIterationIndex++], _viewModel));    
            
            // Opções de arranque
            ObjectsList.Add(new AplicationOptionSlideObject(BarItems[itemIterationIndex++], _viewModel));

            // configure sever
            var serverSlide = new ServerInfoSlideObject(BarItems[itemIterationIndex++], _viewModel);
            ObjectsList.Add(serverSlide);

            // Each known object type gets the same validator attached to its delegate.
            foreach (IWizardObject curObj in ObjectsList)
            {
                if (curObj is CompanyInfoObject)
                {
                    (curObj as CompanyInfoObject).ValidateFieldRequest += ValidateTaskScheduleFieldRequest;
                }
                if (curObj is AplicationOptionSlideObject)
                {
                    (curObj as AplicationOptionSlideObject).ValidateFieldRequest += ValidateTaskScheduleFieldRequest;
                }
                if(curObj is UploadCompanySlideObject)
                {
                    (curObj as UploadCompanySlideObject).ValidateFieldRequest += ValidateTaskScheduleFieldRequest;
                }
                if (curObj is ServerInfoSlideObject)
                {
                    (curObj as ServerInfoSlideObject).ValidateFieldRequest += ValidateTaskScheduleFieldRequest;
                }
            }
        }
        public void ShowDialog()
        {
            ShowDialog(_title, 600, 400, true, true, true);
        }

 
        
        void ValidateTaskScheduleFieldRequest(object sender, RoutedEventArgs e)
        {
            BaseEdit senderBaseEdit = sender as BaseEdit;
            // The control's Name is used as the property name, so editor names must match the view
            // model's error keys. A null or empty result means the field is valid.
            var isCorrect = ((IDataErrorInfo)_viewModel)[senderBaseEdit.Name];
            if (!string.IsNullOrEmpty(isCorrect))
            {
                senderBaseEdit.SetToolTip(isCorrect);
                // For example, an error text for Email becomes its tooltip and a critical
                // validation error, which the company slide's HasValidationError check then sees.
                BaseEditHelper.SetValidationError(senderBaseEdit, new BaseValidationError(isCorrect, new System.Exception(isCorrect), ErrorType.Critical));
                return;
            }
            else
            {
                // Clearing both the tooltip and the error on success stops a corrected field from
                // keeping an old message.
                senderBaseEdit.SetToolTip(null);
                BaseEditHelper.SetValidationError(senderBaseEdit, null);
            }
        }

        public override bool OnWizarFinish()
        {
            switch (Slide.KeyId)
            {
                case "licenceInfo":
                    return Slide.CanNavigateNextSlide();
                case "companyInfo":
                    return Slide.CanNavigateNextSlide();
                case "appOptions":
                    return Slide.CanNavigateNextSlide();
                case "serverInfo":
                    // Save runs only from the server slide and only after its own check passes,
                    // and its result decides whether the wizard finishes.
                    if (Slide.CanNavigateNextSlide())
                        return _viewModel.Save();
                    return false;
                default:
                    return true;
            }
        }

        public override void SlideLoaded()
        {
            if (Slide.KeyId.Equals("serverInfo"))
            {
                ButtonCancel.Visibility = Visibility.Visible;
            }

            // While editing, this runs on every slide load, not only the first one.
            if (!_viewModel.IsNew)
            {
                BarItemRequestNextSlide(1);
            }
        }
    }
}
