using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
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
    
        /// <summary>
        /// The service downloads the period's payments from the IfThenPay web service (its address one of the plug-in's settings, here a
        /// local listener answering as the service does): the paid references come back, a row with an error is left out.
        /// </summary>
        [Fact]
        public void PaymentsOfAPeriodAreDownloadedFromTheService()
        {
            using (new SalesDatabase())
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://localhost:" + port + "/ifthenpay/");
                listener.Start();
                var settings = new RalnoRa.IfThenPay.IfThenPaySettings { ServiceUrl = "http://localhost:" + port + "/ifthenpay/GetPaymentsJson" };
                RalnoRa.Framework.ConfigHelper.Save(settings.Id, settings.SecondaryId, settings, false);
                try
                {
                    Task<string> request = Task.Run(() =>
                    {
                        HttpListenerContext context = listener.GetContext();
                        string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                        byte[] answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"https://www.ifthenpay.com/\">"
                            + "[{\"Entidade\":\"11604\",\"Referencia\":\"123456789\",\"Valor\":\"12,50\",\"DtHrPagamento\":\"13/12/2026 10:15:00\",\"CodigoErro\":\"0\",\"MensagemErro\":\"\"},"
                            + "{\"Entidade\":\"11604\",\"Referencia\":\"987654321\",\"Valor\":\"3,00\",\"DtHrPagamento\":\"13/12/2026 11:00:00\",\"CodigoErro\":\"1\",\"MensagemErro\":\"Erro\"}]</string>");
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                        return body;
                    });

                    var payments = new RalnoRa.IfThenPay.IfThenPay().GetPayments(new DateTime(2026, 12, 1), new DateTime(2026, 12, 13, 23, 59, 59));

                    Assert.Contains("dtHrInicio=01-12-2026 00:00:00&&dtHrFim=13-12-2026 23:59:59", request.Result);
                    RalnoRa.Entities.MBReference payment = payments.Single();
                    Assert.Equal(11604, payment.Entity);
                    Assert.Equal(123456789, payment.Reference);
                    Assert.Equal(12.50m, payment.Amount);
                }
                finally
                {
                    listener.Close();
                }
            }
        }

        /// <summary>
        /// The POS's settings dialog (IfThenPayZenveVel) reopened on saved settings whose key group and sub-entity
        /// start with a zero shows them as saved, so OK pressed without retyping confirms them unchanged.
        /// </summary>
        [Fact]
        public void SettingsSavedWithLeadingZerosAreConfirmedUnchanged()
        {
            using (new SalesDatabase())
            {
                string images = Constant.PathImage;
                Constant.PathImage = Path.Combine(SalesDatabase.PartFolder("036_XRest"), "images") + Path.DirectorySeparatorChar;
                Gtk.Application.Init();
                global::XRest.SkinBO.GetInstance().LoadSkin();
                global::XRest.SkinUtilsUI.LoadedSkin = global::XRest.SkinBO.GetInstance().SkinBE;
                var answered = new HashSet<Gtk.Window>();
                uint answering = GLib.Timeout.Add(50, () =>
                {
                    foreach (Gtk.Window window in Gtk.Window.ListToplevels().Where(w => w.Visible && !answered.Contains(w)))
                    {
                        answered.Add(window);
                        if (window is global::XRest.CommonFormUI form)
                            GLib.Idle.Add(() =>
                            {
                                form.FormButtonOK.Click();
                                if (form.Visible)
                                    form.FormButtonExit.Click();
                                return false;
                            });
                        else if (window.GetType() == typeof(Gtk.Dialog))
                            GLib.Idle.Add(() =>
                            {
                                PosSaleJobTests.Widgets(window).OfType<global::XRest.XDctrButtonWT>().First().Click();
                                return false;
                            });
                    }
                    return true;
                });
                try
                {
                    var settings = new RalnoRa.IfThenPay.IfThenPaySettings { Entidade = "11604", Subentidade = "012", Chavebackoffice = "0123-4567-8901-2345" };
                    RalnoRa.IfThenPay.IfThenPaySettings confirmed = new RalnoRa.IfThenPay.IfThenPayZenveVel().Show(settings, null);
                    Assert.NotNull(confirmed);
                    Assert.Equal(new[] { "11604", "012", "0123-4567-8901-2345" }, new[] { confirmed.Entidade, confirmed.Subentidade, confirmed.Chavebackoffice });
                }
                finally
                {
                    GLib.Source.Remove(answering);
                    Constant.PathImage = images;
                }
            }
        }
    }
}
