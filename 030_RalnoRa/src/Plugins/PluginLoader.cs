using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.Plugins
{
    /// <summary>
    /// The MEF catalog of the plug-ins (plugins/*.dll) that the PluginManager lists as enabled and
    /// that PluginAuthorizationManager authorizes to run; empty without a plugins folder.
    /// </summary>
    public class PluginLoader
    {
        public AggregateCatalog LoadPlugins()
        {
            var catalog = new AggregateCatalog();
            if (!Directory.Exists("plugins"))
                return catalog;
            var authorization = new PluginAuthorizationManager();
            foreach (PluginIdentifier plugin in new PluginManager().GetAllMergedPlugins().Where(x => x.Value && authorization.Verify(x)))
                catalog.Catalogs.Add(new AssemblyCatalog(Assembly.LoadFrom(Path.Combine("plugins", plugin.Key))));
            return catalog;
        }
    }
}
