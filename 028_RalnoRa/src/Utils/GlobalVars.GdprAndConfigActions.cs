/*
 * Adds to GlobalVars a read/write GDPR property over _GDPR and a private holder pairing a
 * description with an action to run and a flag for running it in the background.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class GlobalVars
    {
        public static GDPRSettings GDPR
        {
            get =>_GDPR;
            set => _GDPR = value;
        }

        private class InitialConfigAction
        {
            /// <summary>
            /// AllowBackground defaults to true with this constructor.
            /// </summary>
            public InitialConfigAction(string description, System.Action action) : this(description, action, true)
            {

            }

            public InitialConfigAction(string description, System.Action action, bool allowBackground)
            {
                Description = description;
                Action = action;
                AllowBackground = allowBackground;
            }

            public string Description { get; private set; }
            public System.Action Action { get; private set; }
            public bool AllowBackground { get; private set; }
        }
    }
}
