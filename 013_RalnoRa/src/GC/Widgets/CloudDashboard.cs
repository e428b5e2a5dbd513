using System.Collections.Generic;

namespace RalnoRa.GC.Widgets
{
    /// <summary>A dashboard kept in the cloud: its owner, name and the widgets it lays out.</summary>
    public class CloudDashboard
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>User the dashboard belongs to (0: everyone).</summary>
        public int OwnerId { get; set; }

        /// <summary>Ids of the widgets, in layout order.</summary>
        public List<string> Widgets { get; set; } = new List<string>();

        public override string ToString()
        {
            return Name;
        }
    }
}
