using System;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// A new appointment was saved: the calendar swaps the temporary id it gave the appointment (TempId) for the one the
    /// database gave it (NewId).
    /// </summary>
    public class AppointmentEventArgs : EventArgs
    {
        public int NewId { get; set; }
        public int TempId { get; set; }
    }
}
