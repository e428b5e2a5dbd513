using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Plugins;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The IfThenPay plug-in (021) is found in plugins/ by the POS's MEF composition as an IXDEntryPoint, and its Init
    /// adds the Multibanco reference service only when the licence has the module: without a licence it adds none.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class IfThenPayPluginTests
    {
        [ImportMany(typeof(IXDEntryPoint))]
        private IEnumerable<Lazy<IXDEntryPoint>> entryPoints = null;

        [Fact]
        public void ThePluginIsFoundInPluginsAndItsServiceWaitsForTheLicenceModule()
        {
            string plugins = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(plugins);
            try
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalnoRaIfThenPay.dll"), Path.Combine(plugins, "RalnoRaIfThenPay.dll"));
                using (var container = new CompositionContainer(new DirectoryCatalog(plugins)))
                {
                    container.ComposeParts(this);
                    IXDEntryPoint entryPoint = entryPoints.Single().Value;
                    Assert.Equal("RalnoRa.IfThenPay.EntryPoint", entryPoint.GetType().FullName);

                    int services = GlobalVars.GlobalListMBReferenceService.Count;
                    entryPoint.Init();
                    Assert.False(SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.MBReferenceService));
                    Assert.Equal(services, GlobalVars.GlobalListMBReferenceService.Count);
                }
            }
            finally
            {
                Directory.Delete(plugins, true);
            }
        }
    }
}
