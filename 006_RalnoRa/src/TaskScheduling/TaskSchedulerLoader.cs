/*
 * When the task scheduling module is licensed, composes every ITaskScheduler export found in the
 * utilities assembly, this assembly and loaded plugins. MEF passes them to the setter, which
 * forwards them to ScheduledTaskProvider. Composition errors are logged and not re-thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Model;
using RalnoRa.Plugins;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.TaskScheduling
{
    public class TaskSchedulerLoader
    {
        /// <summary>
        /// Setter-only import. Recomposition lets MEF set the list again when the catalogs change,
        /// and Lazy defers creating each scheduler until its Value is read.
        /// </summary>
        [ImportMany(typeof(ITaskScheduler), AllowRecomposition = true)]
        public IEnumerable<Lazy<ITaskScheduler>> AllTaskSchedulers
        {
            set
            {
                ScheduledTaskProvider.SetTaskSchedulers(value);
            }
        }

        public void InitializeComposition()
        {
            try
            {
                if (SolroMex.IsModuleActive(License.LicenseModules.TaskScheduling))
                {
                    PluginLoader pluginLoader = new PluginLoader();
                    AssemblyCatalog catalogUtils = new AssemblyCatalog(typeof(Utils.Log).Assembly);
                    CompositionContainer container = new CompositionContainer(new AggregateCatalog(catalogUtils, new AssemblyCatalog(GetType().Assembly), pluginLoader.LoadPlugins()));
                    container.ComposeParts(this);
                }
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
            }
        }
    }
}
