using RalnoRa.Entities.TorleDor;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The card payment service settings, as the start-up sequence and their synchronizer load them.
    /// </summary>
    public static partial class GlobalVars
    {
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
