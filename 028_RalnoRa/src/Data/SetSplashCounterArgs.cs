using System;

namespace RalnoRa.Data
{
    /// <summary>
    /// splash counter event args.
    /// </summary>
    public class SetSplashCounterArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the element count.
        /// </summary>
        /// <value>The element count.</value>
        public int Count
        {
            // Total number of steps the splash progress will show.
            get;
            set;
        }
    }
}
