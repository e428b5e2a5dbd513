/*
 * Discovers cash-machine drivers through MEF and stores them in the _drivers import. Init builds a
 * catalog from the DLLs in a plugins folder, when that folder exists, plus every loadable type of
 * the running assembly and of the assembly that holds Log. It then composes this object so that
 * the ImportMany field is filled. Load failures are logged rather than thrown. In that case
 * _drivers stays unset, and Program's manager finds no driver for any id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RalnoRa.GenericCashMachines;
using RalnoRa.Utils;

namespace RalnoRa.GenericCashMachines
{
    internal class ApplicationLoader
    {
        /// <summary>
        /// We need the IEnumerable to be able to lazy loading the DLLs
        /// </summary>
        [ImportMany(typeof(ICashMachineOperations), AllowRecomposition = true)] public IEnumerable<Lazy<ICashMachineOperations, Dictionary<string, object>>> _drivers;

        /// <summary>
        /// Must run before _drivers is read; Program calls it once, on the first message that
        /// parses.
        /// </summary>
        public void Init()
        {
            LoadGenericCashMachines();
        }

        /// <summary>
        /// Loads the drivers using the MEF pattern.
        /// </summary>
        private void LoadGenericCashMachines()
        {
            AggregateCatalog catalog;
            try
            {
                //INITIALIZE
                catalog = new AggregateCatalog();

                //LOAD EXTERNAL DRIVER DLL'S (ie.: third party drivers such as rabbit or quantum)
                if (System.IO.Directory.Exists("plugins"))
                {
                    // A new aggregate seeded with the directory catalog replaces the empty one,
                    // and the per-type catalogs below are added to whichever instance is current.
                    var directoryCatalog = new DirectoryCatalog("plugins");
                    catalog = new AggregateCatalog(directoryCatalog);
                }

                //LOAD INTERNAL DRIVER DLL'S
                var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();

                var typesReferencedInExecutingAssembly = executingAssembly.GetLoadableTypes();
                var typesReferencedInLoggerAssembly = typeof(Log).Assembly.GetLoadableTypes();
                
                // Each type becomes its own TypeCatalog below, so a type that fails to load or
                // exports nothing can be skipped without losing the rest.
                var typesToLoad = typesReferencedInExecutingAssembly.Concat(typesReferencedInLoggerAssembly).ToList();

                var partCount = 0;
                Parallel.ForEach(typesToLoad, t =>
                {
                    try
                    {
                        var typeCatalog = new TypeCatalog(t);
                        var currentPartCount = typeCatalog.Parts.ToArray().Length;
                        // Types without Export attributes yield zero parts and add nothing to the
                        // catalog.
                        if (currentPartCount <= 0)
                        {
                            return;
                        }

                        partCount += currentPartCount;
                        catalog.Catalogs.Add(typeCatalog);
                    }
                    catch (Exception)
                    {
                        //ignore it
                    }
                });
                var container = new CompositionContainer(catalog);
                // Fills the ImportMany on _drivers from every catalog gathered above; the lazy
                // entries create a driver instance only when Value is read.
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException loaderException)
            {
                Log.Write(loaderException);
                // LoaderExceptions holds the per-type failures behind the outer exception, so each
                // one is logged separately.
                foreach (var child in loaderException.LoaderExceptions)
                {
                    Log.Write(child);
                }

                if (Platform.IsWindows)
                {
                    Log.Write("Please update your .NET Framework version to the latest available to your operating system. Usually you can find this marked as an Important Windows Update.");
                }
            }
            catch(System.TypeLoadException loadException)
            {
                Log.Write(loadException);
                Log.Write(loadException.InnerException);
                if (Platform.IsX11)
                {
                    Log.Write("Please upgrade your Mono version to v3 or higher to have access to all functionality");
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }
    }
}
