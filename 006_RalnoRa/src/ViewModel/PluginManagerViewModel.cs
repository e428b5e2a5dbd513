using System.Collections.Generic;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Plugins;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The plugin manager screen: the DLLs of the plugins folder merged with the stored list of
    /// enabled and disabled plugins (PluginManager). The grid edits each plugin's Value (enabled);
    /// SaveChanges stores the whole list, which the plugin loader reads at the next start.
    /// </summary>
    public class PluginManagerViewModel : BindableBase
    {
        private readonly PluginManager _pluginManager = new PluginManager();
        private readonly List<PluginIdentifier> _plugins;

        public PluginManagerViewModel()
        {
            // With no plugins folder there is nothing to merge (PluginManager reads the folder).
            _plugins = Directory.Exists("plugins") ? _pluginManager.GetAllMergedPlugins() : new List<PluginIdentifier>();
        }

        public List<PluginIdentifier> Plugins
        {
            get { return _plugins; }
        }

        /// <summary>A file just copied into the plugins folder joins the list enabled.</summary>
        public void LoadNewPlugin(string namePlugin)
        {
            if (!_plugins.Exists(x => x.Key == namePlugin))
                _plugins.Add(new PluginIdentifier() { Key = namePlugin, Value = true });
            RaisePropertyChanged("Plugins");
        }

        public void SaveChanges()
        {
            _pluginManager.SaveAll(_plugins);
        }
    }
}
