using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Scheduler;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.UI.Views.SchedulerPreferences
{
    /// <summary>
    /// The spa's scheduler settings (general, categories, statuses, resource groups, work time and days by resource)
    /// in the tool window given: OK checks the work hours, hands the settings to the view model and closes the window
    /// with true (the scheduler then saves them); Cancel closes it with false and changes nothing.
    /// </summary>
    public partial class SchedulerPreferencesXdSpaView : SchedulerPreferencesView
    {
        private readonly Window _window;
        private readonly SchedulerViewModel _viewModel;

        public SchedulerPreferencesXdSpaView(Window window, SchedulerViewModel viewModel, AppointmentLabelCollection schedulerLabels, AppointmentLabelCollection originalLabels, AppointmentStatusCollection schedulerStatuses, AppointmentStatusCollection originalStatuses)
            : base(viewModel, schedulerLabels, originalLabels, schedulerStatuses, originalStatuses)
        {
            _window = window;
            _viewModel = viewModel;

            InitializeComponent();

            GeneralViewPanel.Content = ContentGeneralView;
            ResoucesGroupsViewPanel.Content = ContentResourcesGroupsView;
            WorkTimeByResourceViewPanel.Content = ContentWorkTimeByResourceView;
            WorkDaysByResourceViewPanel.Content = ContentWorkDaysByResourceView;
            CategoriesViewPanel.Content = ContentCategoriesView;
            StatusesViewPanel.Content = ContentStatusesView;
        }

        public bool CrmLink => ContentGeneralView.CrmLink;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With working days, the day must end at a time after its start (and not at 00:00).
            if (SchedulerSettings.WorkDays != WeekDays.None)
            {
                if (SchedulerSettings.WorkTimeEnd.Hours == 0 && SchedulerSettings.WorkTimeEnd.Minutes == 0)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(45554));
                    return;
                }
                if (SchedulerSettings.WorkTimeEnd <= SchedulerSettings.WorkTimeStart)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(45555));
                    return;
                }
            }

            // The focused editor writes its value before the settings are read.
            MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

            _viewModel.SetSchedulerSettings(SchedulerSettings, CrmLink, SchedulerResourcesGroups, ResourcesWithWorkTimeDefined,
                                            ResourcesWithWorkDaysDefined.Select(x => x.Resource), Categories, Statuses);
            _window.DialogResult = true;
            _window.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _window.DialogResult = false;
            _window.Close();
        }
    }
}
