/*
 * Event argument types that carry a text message or an integer count for splash-related events.
 */
using System;

namespace RalnoRa.Data
{
    public class IncrementSplashArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class SetSplashCounterArgs : EventArgs
    {
        public int Count { get; set; }
    }
}
