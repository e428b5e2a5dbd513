using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;

namespace RalnoRa.UI.Views.SchedulerPreferences
{
    /// <summary>
    /// The resources that work hours of their own (right) and those on the general work time (left). A resource moved
    /// right starts with the general hours; moved left it goes back to them.
    /// </summary>
    public partial class WorkTimeByResourceView : UserControl
    {
        private readonly SchedulerSettings _settings;

        public WorkTimeByResourceView(SchedulerSettings settings, ObservableCollection<SchedulerResourceBE> defined, ObservableCollection<SchedulerResourceBE> notDefined)
        {
            _settings = settings;
            ResourcesDefined = defined;
            ResourcesNotDefined = notDefined;
            InitializeComponent();
        }

        public ObservableCollection<SchedulerResourceBE> ResourcesDefined { get; }

        public ObservableCollection<SchedulerResourceBE> ResourcesNotDefined { get; }

        private void Define_Click(object sender, RoutedEventArgs e)
        {
            if (NotDefinedGrid.SelectedItem is SchedulerResourceBE resource)
            {
                resource.HasWorkTime = true;
                resource.WorkTimeStart = DateTime.Today + _settings.WorkTimeStart;
                resource.WorkTimeEnd = DateTime.Today + _settings.WorkTimeEnd;
                ResourcesNotDefined.Remove(resource);
                ResourcesDefined.Add(resource);
            }
        }

        private void Undefine_Click(object sender, RoutedEventArgs e)
        {
            if (DefinedGrid.SelectedItem is SchedulerResourceBE resource)
            {
                resource.HasWorkTime = false;
                ResourcesDefined.Remove(resource);
                ResourcesNotDefined.Add(resource);
            }
        }
    }
}
