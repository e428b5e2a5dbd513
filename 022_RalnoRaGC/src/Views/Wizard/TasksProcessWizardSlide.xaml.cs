using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Runs the workers of its TasksProcessWizardObject one after the other (each after the one before has
    /// completed) and shows the running worker's caption, action and progress. The wizard's own handlers of the
    /// workers' WorkCompleted/WorkCanceled move it on.
    /// </summary>
    public partial class TasksProcessWizardSlide : UserControl, IWizardSlide
    {
        private readonly TasksProcessWizardObject _obj;
        private int _current = -1;
        private BackgroundActionsWorker _running;

        public TasksProcessWizardSlide(TasksProcessWizardObject obj)
        {
            _obj = obj;
            KeyId = obj.KeyId;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => null;

        public List<Button> ExtraButtons => null;

        private bool Busy => _running != null && _running.IsBusy;

        public void SlideLoaded()
        {
            _current = -1;
            RunNext();
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide() => !Busy;

        public bool CanNavigateNextSlide() => !Busy;

        /// <summary>
        /// The wizard closes only when no worker runs; a running one is asked to stop after its current action.
        /// </summary>
        public bool CancelRequest(bool cancelButton)
        {
            if (!Busy)
                return true;
            _running.CancelWorker();
            return false;
        }

        private void RunNext()
        {
            _running = null;
            if (++_current >= _obj.Workers.Count)
                return;
            _running = _obj.Workers[_current].Value;
            WorkerCaption.Text = _obj.Workers[_current].Key;
            Progress.Value = 0;
            Progress.Maximum = Math.Max(1, _running.ActionCount);
            _running.BackgroundActionStarted += ActionStarted;
            _running.BackgroundActionCompleted += ActionCompleted;
            _running.WorkCompleted += WorkCompleted;
            _running.WorkCanceled += WorkCanceled;
            _running.RunWithCancellationSupport();
        }

        private void Detach(object worker)
        {
            var done = (BackgroundActionsWorker)worker;
            done.BackgroundActionStarted -= ActionStarted;
            done.BackgroundActionCompleted -= ActionCompleted;
            done.WorkCompleted -= WorkCompleted;
            done.WorkCanceled -= WorkCanceled;
        }

        private void ActionStarted(object sender, BackgroundActionStartedArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => ActionDescription.Text = e.Description));
        }

        private void ActionCompleted(object sender, BackgroundActionCompletedArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => Progress.Value = e.CurrentActionIndex));
        }

        private void WorkCompleted(object sender, EventArgs e)
        {
            Detach(sender);
            RunNext();
        }

        private void WorkCanceled(object sender, EventArgs e)
        {
            Detach(sender);
            _running = null;
        }
    }
}
