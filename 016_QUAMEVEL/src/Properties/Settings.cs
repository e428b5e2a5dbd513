using System.Configuration;

namespace QUAMEVEL.Properties
{
    /// <summary>
    /// The program's user settings: the alphanumeric sender of its messages (AlfaSender), restored at start
    /// and saved when the main window closes.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AlfaSender
        {
            get { return (string)this["AlfaSender"]; }
            set { this["AlfaSender"] = value; }
        }
    }
}
