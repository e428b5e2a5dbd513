using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using RalnoRa.License;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The installed demo package, read from "demos.json" in the config folder: the business models the first run
    /// offers and the demos (folders of the demo folder) each model and program may install. Without that file
    /// there is no package, and the first run offers every business model and every demo folder.
    /// </summary>
    public static class DemoSetup
    {
        public const string PackageFile = "demos.json";

        private static bool _loaded;
        private static DemoPackage _currentPackage;

        public static DemoPackage CurrentPackage
        {
            get
            {
                if (!_loaded)
                {
                    _loaded = true;
                    string path = Path.Combine(Constant.PathConfig, PackageFile);
                    try
                    {
                        if (File.Exists(path)) _currentPackage = JsonConvert.DeserializeObject<DemoPackage>(File.ReadAllText(path));
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Demo package " + path + ": " + ex.Message);
                    }
                }
                return _currentPackage;
            }
            set
            {
                _loaded = true;
                _currentPackage = value;
            }
        }
    }

    public class DemoPackage
    {
        public List<BusinessModelDescriptor> AvailableBusinessModels { get; set; } = new List<BusinessModelDescriptor>();
        public List<DemoDescriptor> AvailableDemos { get; set; } = new List<DemoDescriptor>();
    }

    public class BusinessModelDescriptor
    {
        public BusinessModel BusinessModel { get; set; }
        public string UniqueDisplayName { get; set; }
    }

    /// <summary>A demo: its name, its folder and the business models and programs it is offered to.</summary>
    public class DemoDescriptor
    {
        public string UniqueDisplayName { get; set; }
        public string FolderName { get; set; }
        public List<BusinessModel> BusinessModelVisibilityList { get; set; } = new List<BusinessModel>();
        public List<XDProg> ProgramVisibilityList { get; set; } = new List<XDProg>();
    }
}
