/*
 * Event arguments carrying an integer status that is set at construction and cannot be changed
 * afterwards.
 */
using System;

namespace RalnoRa.Entities.AirMenu
{
    public class ProgressEventArgs : EventArgs
    {
        public int Status { get; private set; }
        public ProgressEventArgs(int status)
        {
            Status = status;
        }
    }
}
