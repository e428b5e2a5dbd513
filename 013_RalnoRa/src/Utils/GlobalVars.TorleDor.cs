using RalnoRa.Entities;
using RalnoRa.Entities.TorleDor;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The card payment service settings, as the start-up sequence and their synchronizer load them.
    /// </summary>
    public static partial class GlobalVars
    {
        /// <summary>
        /// The card payment service settings of this database; null when it has none.
        /// </summary>
        public static TorleDorConfiguration GlobalTorleDorSettings { get; set; }

        /// <summary>
        /// Whether the card payment service reports this business as active (TorleDorService keeps
        /// it up to date).
        /// </summary>
        public static bool IsTorleDorActive { get; set; }

        /// <summary>
        /// The card payment service runs on the terminal its settings name.
        /// </summary>
        public static bool IsTorleDorActiveOnThisTerminal
        {
            get { return GlobalTorleDorSettings != null && GlobalTorleDorSettings.Terminal == IniFile.Terminal; }
        }

        public static void LoadTorleDorSettings()
        {
            GlobalTorleDorSettings = new TorleDorConfigurationProvider().Get();
        }
    }
}
