using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;

namespace RalnoRa.UI.Views.SchedulerPreferences
{
    /// <summary>
    /// The resources that work days of their own (right) and those on the general working days (left). A resource
    /// moved right starts with the general working days; moved left it goes back to them.
    /// </summary>
    public partial class WorkDaysByResourceView : UserControl
    {
        private readonly SchedulerSettings _settings;

        public WorkDaysByResourceView(SchedulerSettings settings, ObservableCollection<SchedulerResourceWorDays> defined, ObservableCollection<SchedulerResourceWorDays> notDefined)
        {
            _settings = settings;
            ResourcesDefined = defined;
            ResourcesNotDefined = notDefined;
            InitializeComponent();

            // Day columns take the culture's short day names (AbbreviatedDayNames starts at Sunday).
            string[] days = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
            SundayColumn.Header = days[0];
            MondayColumn.Header = days[1];
            TuesdayColumn.Header = days[2];
            WednesdayColumn.Header = days[3];
            ThursdayColumn.Header = days[4];
            FridayColumn.Header = days[5];
            SaturdayColumn.Header = days[6];
        }

        public ObservableCollection<SchedulerResourceWorDays> ResourcesDefined { get; }

        public ObservableCollection<SchedulerResourceWorDays> ResourcesNotDefined { get; }

        private void Define_Click(object sender, RoutedEventArgs e)
        {
            if (NotDefinedGrid.SelectedItem is SchedulerResourceWorDays row)
            {
                row.Resource.HasWorkDays = true;
                row.Resource.WorkDays = _settings.WorkDays;
                ResourcesNotDefined.Remove(row);
                ResourcesDefined.Add(row);
            }
        }

        private void Undefine_Click(object sender, RoutedEventArgs e)
        {
            if (DefinedGrid.SelectedItem is SchedulerResourceWorDays row)
            {
                row.Resource.HasWorkDays = false;
                ResourcesDefined.Remove(row);
                ResourcesNotDefined.Add(row);
            }
        }
    }
}
