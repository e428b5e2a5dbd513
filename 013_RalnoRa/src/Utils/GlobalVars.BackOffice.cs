using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class GlobalVars
    {
        private static IADocumentImporter _globalImporterSettings;

        /// <summary>The SIBS payment account as last saved from the smart connections screen.</summary>
        public static SIBSPayment GlobalSIBSSettings { get; set; }

        /// <summary>
        /// The settings of the AI invoice importer (its session token and import options), read
        /// from the configuration on first use.
        /// </summary>
        public static IADocumentImporter GlobalImporterSettings
        {
            get
            {
                if (_globalImporterSettings == null)
                {
                    var settings = new IADocumentImporter();
                    try
                    {
                        new ConfigProvider().Get(settings);
                    }
                    catch (System.Exception ex)
                    {
                        Log.Write(ex);
                    }
                    _globalImporterSettings = settings;
                }
                return _globalImporterSettings;
            }
        }

        /// <summary>Replaces the AI invoice importer settings in use (after they were saved).</summary>
        public static void SetGlobalIAImporterSettings(IADocumentImporter settings)
        {
            _globalImporterSettings = settings;
        }
    }
}
