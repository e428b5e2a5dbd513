/*
 * Prepares the process for scale work and discovers the available scale drivers through MEF. Init
 * runs in a fixed order: it resets the current user, loads the licence and ini settings, picks the
 * language from those settings, configures and then connects the database, and loads the terminal
 * configuration. Only then does it build a catalog from a "plugins" folder plus every loadable
 * type in this assembly and in the assembly holding Log. It then composes this object to fill
 * _scaleDrivers and publishes that list to GenericScaleManager.AvailableDrivers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GenericScales
{
    public class ApplicationLoader
    {
        /// <summary>
        /// Filled by ComposeParts with each exported IScaleDriver and its export metadata; Lazy
        /// means a driver instance is only created when its Value is first read.
        /// </summary>
        [ImportMany(typeof(Scales.IScaleDriver), AllowRecomposition = true)]
        public IEnumerable<Lazy<Scales.IScaleDriver, Dictionary<string, object>>> _scaleDrivers;

        /// <summary>
        /// Set only when the plugins folder exists.
        /// </summary>
        private DirectoryCatalog dirCatalog;

        public void Init()
        {
            SystemSettings.CurrentUser = new Entities.UserBE();

            // The ini file must be loaded before the language is chosen, because the language
            // comes from IniFile.Lang.
            SolroMex.Load(Constant.PathLicense + Constant.LicFile);
            IniFile.Load();
            Localization.Language = new Languages(IniFile.Lang);

            Data.Db.Configure();
            Data.Db.Connect();

            GlobalVars.LoadTerminalConfig();

            LoadGenericScales();
        }

        private void LoadGenericScales()
        {
            int partCount = 0;

            try
            {
                // Starts empty and is replaced by one wrapping the plugins catalog when that
                // folder, resolved against the current working directory, exists.
                var catalog = new AggregateCatalog();

                if (Directory.Exists("plugins"))
                {
                    dirCatalog = new DirectoryCatalog("plugins");
                    catalog = new AggregateCatalog(dirCatalog);
                }

                List<Type> allTypes = new List<Type>();
                allTypes.AddRange(Assembly.GetExecutingAssembly().GetLoadableTypes());
                allTypes.AddRange(typeof(Log).Assembly.GetLoadableTypes());

                // Each type gets its own TypeCatalog, which is added only if it yields at least
                // one part; a type whose inspection throws is skipped and discovery goes on with
                // the rest.
                Parallel.ForEach(allTypes, (t) =>
                {
                    try
                    {
                        var typeCatalog = new TypeCatalog(t);
                        var availParts = typeCatalog.Parts.ToArray().Length;

                        if (availParts > 0)
                        {
                            partCount += availParts;
                            catalog.Catalogs.Add(typeCatalog);
                        }
                    }
                    catch (Exception)
                    {

                    }
                });

                var container = new CompositionContainer(catalog);
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException ex)
            {
                Log.Write(ex);
                // LoaderExceptions holds the per-type load errors that the outer exception message
                // does not show.
                foreach (var exLo in ex.LoaderExceptions)
                    Log.Write(exLo);

                if (Platform.IsWindows)
                    Log.Write("Please update your .NET Framework version to the latest available to your operating system. Usually you can find this marked as an Important Windows Update.");
            }
            catch (TypeLoadException ex)
            {
                Log.Write(ex);
                Log.Write(ex.InnerException);
                if (Platform.IsX11)
                    Log.Write("Please upgrade your Mono version to v3 or higher to have access to all functionality");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            // Runs after every outcome, including a failed composition, so the manager receives
            // whatever _scaleDrivers holds at that point.
            Scales.GenericScaleManager.AvailableDrivers = _scaleDrivers;
        }
    }
}
