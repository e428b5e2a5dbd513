namespace DiscoCardVerification
{
    public static class Constants
    {
        /// <summary>
        /// If used as file paths, these relative values resolve against the current working
        /// directory.
        /// </summary>
        public const string PathConfig = "../../cfg/";
        public const string LicencePath = "../../cfg/xd.lic";
        public const string IniFile = "xd.ini";
        public const string AppVersion = "2024.02";
        public const string PathLog = "errorlog/";
        public const string LogFile = "zennovex.log";
        public const int DefaultMySqlPort = 3308;
        public const string ConfigurationFileUri = "config.xml";
        /// <summary>SQL the income monitor (025) runs on its database at start, before its views.</summary>
        public const string QueryFile = PathConfig + "veltenex.sql";
    }
}
