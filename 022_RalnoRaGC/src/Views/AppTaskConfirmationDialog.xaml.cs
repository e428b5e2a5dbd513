/*
 * Modal dialog that asks the user what to do with a due task: execute it, cancel it, or move it to
 * another date. The proposed date starts one day after the task's execution date. Each button
 * stores an AppTaskDialogResult and sets DialogResult to true, so after ShowDialog returns the
 * caller tells the choices apart by reading AppTaskDialogResult, not the dialog's bool result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for AppTaskConfirmationDialog.xaml
    /// </summary>
    public partial class AppTaskConfirmationDialog
    {
        #region Private members

        /// <summary>
        /// Bound to the date editor, but it is only sent back in the result when the reschedule
        /// button is used.
        /// </summary>
        private DateTime _reScheduleDate;
        private RalnoRa.Utils.AppTaskDialogResult _result;
        private RalnoRa.Entities.BaseAppTask _currentTask;

        #endregion

        #region Public properties

        public AppTaskConfirmationDialog()
        {
            // The DXToolWindow helper is built before InitializeComponent and not kept; it only
            // receives this window and the calendar icon style.
            new RalnoRa.GC.Utils.DXToolWindow(this, new RalnoRa.GC.Utils.DXToolWindowStyle { IconPathType = UriKind.Absolute, IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/calendar.png" });
            InitializeComponent();
            this.DataContext = this;
        }

        public AppTaskConfirmationDialog(RalnoRa.Entities.BaseAppTask currentTask)
            : this()
        {
            _currentTask = currentTask;
            // This is the default proposal. An execution date of day N at 09:00 gives day N+1 at
            // 09:00, so the time of day is kept, while rebuilding from Ticks leaves the Kind as
            // Unspecified.
            _reScheduleDate = new DateTime(_currentTask.ExecutionDate.Ticks).AddDays(1);
            // The parameterless constructor bound while _currentTask was still null. Clearing
            // DataContext and setting it again makes the bindings read LabelContent and
            // ReScheduleDate again now that the task is known.
            this.DataContext = null;
            this.DataContext = this;
        }

        public string LabelContent { get { return string.Format(Language.Translate(43718), _currentTask.Description, _currentTask.ExecutionDate.ToString()); } }

        public DateTime ReScheduleDate
        {
            get { return _reScheduleDate; }
            set { _reScheduleDate = value; }
        }

      /// <summary>
      /// Stays null when the window closes without one of the three buttons, for example from its
      /// title bar.
      /// </summary>
      public RalnoRa.Utils.AppTaskDialogResult AppTaskDialogResult
        {
            get { return _result; }
        }

        #endregion
        #region Events

        private void uiExecuteBt_Click(object sender, RoutedEventArgs e)
        {
          _result = new RalnoRa.Utils.AppTaskDialogResult { SelectedOption = RalnoRa.Utils.AppTaskOption.Execute };
            DialogResult = true;
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
          _result = new RalnoRa.Utils.AppTaskDialogResult { SelectedOption = RalnoRa.Utils.AppTaskOption.Cancel };
            DialogResult = true;
        }

        private void uiReScheduleBt_Click(object sender, RoutedEventArgs e)
        {
          // Execute and Cancel results carry no date; only the reschedule result copies the bound
          // date.
          _result = new RalnoRa.Utils.AppTaskDialogResult { SelectedOption = RalnoRa.Utils.AppTaskOption.ReSchedule, ReScheduleDate = _reScheduleDate };
            DialogResult = true;
        }

        #endregion
    }
}
