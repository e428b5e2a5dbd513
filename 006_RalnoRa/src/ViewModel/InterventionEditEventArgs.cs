using System;
using RalnoRa.Entities;

namespace RalnoRa.ViewModel
{
    /// <summary>Asks the screen to edit an intervention; it answers with the intervention edited.</summary>
    public class InterventionEditEventArgs : EventArgs
    {
        public Intervention Intervention { get; set; }

        /// <summary>True when the screen changed the intervention (the appointment then takes its values).</summary>
        public bool HasChanges { get; set; }
    }
}
