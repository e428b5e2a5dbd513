/*
 * Merges the plugin DLLs found in the plugins folder with the saved plugin configuration, and
 * saves a list back to that configuration. The folder path is relative, so it is resolved against
 * the process's current working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Plugins
{
    public class PluginManager
    {
        /// <summary>
        /// Only file names are kept. A missing plugins folder makes Directory.GetFiles throw.
        /// </summary>
        private List<String> GetAllPluginNamesFromFile()
        {
            var res = new List<String>();
            //pega todos os dlls da pasta plugin

            string[] allFiles = Directory.GetFiles("plugins", "*.dll");
            foreach (var dllFullPath in allFiles)
            {
                var dllname = Path.GetFileName(dllFullPath);
                res.Add(dllname);
            }
            return res;
        }

        private List<PluginIdentifier> GetAllPluginsFromConfiguration()
        {
            var cfg = new PluginManagerConfig();
            var res = new List<PluginIdentifier>();
            var pr = new ConfigProvider();
            pr.Get(cfg);
            foreach (var plugin in cfg.PluginList)
            {
                // Configured plugins whose file is no longer in the folder are dropped.
                if (System.IO.File.Exists(Path.Combine("plugins", plugin.Key)))
                    res.Add(plugin);
            }
            return res;
        }

        public List<PluginIdentifier> GetAllMergedPlugins()
        {
            var files = GetAllPluginNamesFromFile();
            var nd = GetAllPluginsFromConfiguration();
            foreach (var plugin in files)
            {
                // Configured entries keep their stored value and come first, and files not yet
                // configured are appended with Value true. For example, a configuration {a.dll
                // false} with files a.dll and b.dll gives a.dll false, then b.dll true. Keys are
                // compared case-sensitively.
                if (nd.Exists(x => x.Key == plugin) == false)
                {
                    nd.Add(new PluginIdentifier(){Key = plugin, Value = true});
                }
            }
            return nd;
        }

        /// <summary>
        /// Replaces the stored plugin list with dic exactly as given.
        /// </summary>
        public void SaveAll(
            List<PluginIdentifier> dic)
        {
            var cfg = new PluginManagerConfig();
            cfg.PluginList = dic;
            var pr = new ConfigProvider();
            pr.Save(cfg);
        }
    }
}
