using System;
using RalnoRa.Entities;

namespace RalnoRa.ViewModel
{
    /// <summary>Asks the screen to edit an intervention; it answers with the intervention edited.</summary>
    public class InterventionEditEventArgs : EventArgs
    {
        public Intervention Intervention { get; set; }
    }
}
