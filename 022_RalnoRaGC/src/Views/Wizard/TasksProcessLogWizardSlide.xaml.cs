using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Shows the log of its TasksProcessLogWizardObject when loaded: the summary, then a line per processed item.
    /// Its result is the log.
    /// </summary>
    public partial class TasksProcessLogWizardSlide : UserControl, IWizardSlide
    {
        private readonly TasksProcessLogWizardObject _obj;

        public TasksProcessLogWizardSlide(TasksProcessLogWizardObject obj)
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

        public string NextButtonText => _obj.NextButtonText;

        public object Result => _obj.Log;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
            if (_obj.Log == null)
                return;
            Resume.Text = string.Join(Environment.NewLine, _obj.Log.LogResume);
            Lines.ItemsSource = _obj.Log.LogDetailed.ToList();
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide() => true;

        public bool CanNavigateNextSlide() => true;
    }
}
