/*
 * Opens the task scheduler wizard as a dialog rather than as an appended view: IsDialog is true
 * and CreateOrAppendView returns null. One ShowDialog overload prepares a new task and the other
 * loads a clone of a selected ScheduledTask into the view model before the wizard is shown.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.Wizard;

namespace RalnoRa.GC.Factories
{
    public class TaskSchedulerWizardViewFactory : ViewFactory
    {
        public TaskSchedulerWizardViewFactory(IViewManager ViewManager) : base(ViewManager) { }

        public override IView CreateOrAppendView(ViewModelBase viewModel)
        {
            return null;
        }

        public override bool IsDialog
        {
            get
            {
                return true;
            }
        }

        public override void ShowDialog(ViewModelBase viewModel)
        {
            // The as cast yields null for any view model other than XDTaskSchedulerViewModel, and
            // the method then returns without showing anything.
            var vm = viewModel as XDTaskSchedulerViewModel;

            if (vm != null)
            {
                // NewTask runs before the wizard manager is built, so the view model is prepared
                // by the time the wizard receives it.
                vm.NewTask();
                var dialog = new XDTaskSchedulerWizardManager(vm);

                dialog.ShowDialog();
            }
        }

        public override void ShowDialog(ViewModelBase viewModel, object selectedEntity)
        {
            var vm = viewModel as XDTaskSchedulerViewModel;

            if (vm != null)
            {
                // selectedEntity must be a ScheduledTask; for anything else, or null, the as cast
                // yields null and the Clone call throws. The view model receives the result of
                // Clone rather than the selected object itself.
                vm.TaskScheduler = (selectedEntity as ScheduledTask).Clone();
                var dialog = new XDTaskSchedulerWizardManager(vm);

                dialog.ShowDialog();
            }
        }
    }
}
