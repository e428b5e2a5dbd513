using System;

namespace RalnoRa.Data
{
    /// <summary>
    /// Increment splash args.
    /// </summary>
    public class IncrementSplashArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            // Text shown for the step being advanced.
            get;
            set;
        }
    }
}
