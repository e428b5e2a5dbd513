using System.Windows;
using System.Windows.Controls;
using DevExpress.XtraScheduler;
using RalnoRa.ViewModel;

namespace RalnoRa.UI.Views
{
    /// <summary>
    /// The content of the scheduler's appointment window: the window it is shown in (Container), the scheduler's view
    /// model, the appointment and its controller. NewAppointmentFormView makes the form the scheduler opens.
    /// </summary>
    public class AppointmentFormViewBase : UserControl
    {
        /// <summary>For the designer and the markup of the derived forms.</summary>
        protected AppointmentFormViewBase()
        {
        }

        protected AppointmentFormViewBase(Window window, SchedulerViewModel viewModel, AppointmentManager manager, Appointment appointment)
        {
            Container = window;
            ViewModel = viewModel;
            AppointmentManager = manager;
            Appointment = appointment;
        }

        /// <summary>The window the form is shown in; the form closes it with its answer.</summary>
        public Window Container { get; }

        public SchedulerViewModel ViewModel { get; }

        public AppointmentManager AppointmentManager { get; }

        public Appointment Appointment { get; }

        /// <summary>The appointment form, shown in window.</summary>
        public static AppointmentFormViewBase NewAppointmentFormView(Window window, SchedulerViewModel viewModel, AppointmentManager manager, Appointment appointment)
        {
            return new AppointmentFormView(window, viewModel, manager, appointment);
        }
    }
}
