using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using RalnoRa.GC.ViewModel;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The task scheduler wizard (TaskSchedulerWizardViewFactory): the task and its frequency, the task's own
    /// settings, when it runs, who is notified; Finish saves the task through the view model. Each editor is
    /// validated by the view model's IDataErrorInfo under the editor's name.
    /// </summary>
    public class XDTaskSchedulerWizardManager : WizardManager
    {
        private readonly XDTaskSchedulerViewModel _viewModel;

        public XDTaskSchedulerWizardManager(XDTaskSchedulerViewModel viewModel)
        {
            _viewModel = viewModel;
            ObjectsList.Add(new XDTaskSchedulerChooserObject("task", viewModel) { ValidateFieldRequest = Validate });
            ObjectsList.Add(new XDTaskSchedulerSettingsObject("settings", viewModel));
            ObjectsList.Add(new XDTaskSchedulerFrequencyObject("frequency", viewModel) { ValidateFieldRequest = Validate });
            ObjectsList.Add(new XDTaskSchedulerNotifySettingsObject("notify", viewModel) { ValidateFieldRequest = Validate });
        }

        public void ShowDialog()
        {
            ShowDialog(_viewModel.Title, 520, 420);
        }

        public override bool OnWizarFinish()
        {
            return _viewModel.Save();
        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            if (sender is BaseEdit editor)
            {
                string error = _viewModel[editor.Name];
                editor.ValidationError = error == null ? null : new BaseValidationError(error);
            }
        }
    }
}
