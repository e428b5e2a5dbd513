using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using RalnoRa.Plugins;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The online shops the program can work with (every IOnlineShopClient exported by the core and
    /// by the plug-ins) and the one chosen in the settings (OtherConfigurations.OnlineShopId).
    /// </summary>
    public static class OnlineShop
    {
        /// <summary>The shops found by Load; null until then.</summary>
        public static IEnumerable<Lazy<IOnlineShopClient>> AllShops { get; set; }

        /// <summary>The shop in use, null when none is chosen.</summary>
        public static IOnlineShopClient Current { get; set; }

        /// <summary>
        /// Finds the shops exported by the core and by the assemblies of pluginsPath (when given and
        /// present).
        /// </summary>
        public static void Load(string pluginsPath = null)
        {
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(IOnlineShopClient).Assembly));
            if (!string.IsNullOrEmpty(pluginsPath) && Directory.Exists(pluginsPath))
            {
                catalog.Catalogs.Add(new DirectoryCatalog(pluginsPath, "*.dll"));
            }

            var container = new CompositionContainer(catalog);
            AllShops = container.GetExports<IOnlineShopClient>().ToList();
        }

        /// <summary>
        /// Makes the shop with this service id the current one (none when no shop has it, or for
        /// the "Dummy" id that means no shop) and returns it.
        /// </summary>
        public static IOnlineShopClient Select(string serviceId)
        {
            Current = AllShops == null || string.IsNullOrEmpty(serviceId) || serviceId == "Dummy"
                ? null
                : AllShops.FirstOrDefault(x => x.Value.ServiceId == serviceId)?.Value;
            return Current;
        }
    }
}
