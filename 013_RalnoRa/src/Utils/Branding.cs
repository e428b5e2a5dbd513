using System;
using System.IO;
using Newtonsoft.Json;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The brand of this installation, read once from "brand.json" in the config folder; null (the
    /// product's own names) without that file.
    /// </summary>
    public class Branding
    {
        public const string BrandFile = "brand.json";

        private static bool _loaded;
        private static Brand _currentBrand;

        public static Brand CurrentBrand
        {
            get
            {
                if (!_loaded)
                {
                    _loaded = true;
                    string path = Path.Combine(Constant.PathConfig, BrandFile);
                    try
                    {
                        if (File.Exists(path)) _currentBrand = JsonConvert.DeserializeObject<Brand>(File.ReadAllText(path));
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Brand " + path + ": " + ex.Message);
                    }
                }
                return _currentBrand;
            }
        }

        /// <summary>Reads the brand file again (the back office does it as it starts).</summary>
        public void LoadBrandings()
        {
            _loaded = false;
            _ = CurrentBrand;
        }
    }
}
