using System.ComponentModel;
using RalnoRa.Entities;

namespace RalnoRa.UI.Views.SchedulerPreferences
{
    /// <summary>
    /// A scheduler resource with its own working days, one tick per day of the week (a row of the work days by
    /// resource panel). Ticking a day writes it into the resource's WorkDays.
    /// </summary>
    public class SchedulerResourceWorDays : INotifyPropertyChanged
    {
        public SchedulerResourceWorDays(SchedulerResourceBE resource)
        {
            Resource = resource;
        }

        public SchedulerResourceBE Resource { get; }

        public string Name => Resource.Name;

        public bool Sunday { get => Has(WeekDays.Sunday); set => Set(WeekDays.Sunday, value, nameof(Sunday)); }
        public bool Monday { get => Has(WeekDays.Monday); set => Set(WeekDays.Monday, value, nameof(Monday)); }
        public bool Tuesday { get => Has(WeekDays.Tuesday); set => Set(WeekDays.Tuesday, value, nameof(Tuesday)); }
        public bool Wednesday { get => Has(WeekDays.Wednesday); set => Set(WeekDays.Wednesday, value, nameof(Wednesday)); }
        public bool Thursday { get => Has(WeekDays.Thursday); set => Set(WeekDays.Thursday, value, nameof(Thursday)); }
        public bool Friday { get => Has(WeekDays.Friday); set => Set(WeekDays.Friday, value, nameof(Friday)); }
        public bool Saturday { get => Has(WeekDays.Saturday); set => Set(WeekDays.Saturday, value, nameof(Saturday)); }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool Has(WeekDays day)
        {
            return (Resource.WorkDays & day) == day;
        }

        private void Set(WeekDays day, bool value, string propertyName)
        {
            Resource.WorkDays = value ? Resource.WorkDays | day : Resource.WorkDays & ~day;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
