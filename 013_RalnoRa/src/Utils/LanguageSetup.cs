using System;
using System.IO;
using Newtonsoft.Json;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The installed language package, read from "languages.json" in the config folder. Without
    /// that file (or when it cannot be read) there is no package, and Languages falls back as it
    /// does for a missing phrase file.
    /// </summary>
    public static class LanguageSetup
    {
        public const string PackageFile = "languages.json";

        public static LanguagePackage CurrentPackage { get; set; }

        public static void LoadPackage()
        {
            string path = Path.Combine(Constant.PathConfig, PackageFile);
            try
            {
                CurrentPackage = File.Exists(path) ? JsonConvert.DeserializeObject<LanguagePackage>(File.ReadAllText(path)) : null;
            }
            catch (Exception ex)
            {
                CurrentPackage = null;
                Log.Write("Language package " + path + ": " + ex.Message);
            }
        }
    }
}
