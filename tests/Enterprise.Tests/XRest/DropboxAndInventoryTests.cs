using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Enterprise.Tests.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The POS's Dropbox backups (DropboxBackupManager, as DropboxConfigUI and DropboxRestoreUI run it) and the
    /// inventory count sheet and document type of the inventory import screens.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DropboxAndInventoryTests
    {
        /// <summary>
        /// The Dropbox HTTP API calls the backup makes, on this machine: files kept by path in memory.
        /// </summary>
        private sealed class DropboxFolder : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            public readonly string Url;

            public DropboxFolder()
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://localhost:" + port;
                _listener.Prefixes.Add(Url + "/");
                _listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); } catch { return; }
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    JObject argument = JObject.Parse(context.Request.Headers["Dropbox-API-Arg"] ?? System.Text.Encoding.UTF8.GetString(body.ToArray()));
                    string path = (string)argument["path"];
                    byte[] answer = new byte[0];
                    lock (Files)
                    {
                        switch (context.Request.Url.AbsolutePath)
                        {
                            case "/2/files/upload":
                                Files[path] = body.ToArray();
                                break;
                            case "/2/files/download" when Files.ContainsKey(path):
                                answer = Files[path];
                                break;
                            case "/2/files/list_folder":
                                answer = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
                                {
                                    entries = Files.Keys.Where(k => Path.GetDirectoryName(k).Replace('\\', '/') == path).Select(k => new Dictionary<string, string> { { ".tag", "file" }, { "name", Path.GetFileName(k) } })
                                }));
                                break;
                            default:
                                context.Response.StatusCode = 409;
                                break;
                        }
                    }
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        [Fact]
        public void DropboxBackupOfTheServerDatabaseIsListedAndRestoresWhatWasDeleted()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var dropbox = new DropboxFolder())
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                DropboxManager.ApiUrl = DropboxManager.ContentUrl = dropbox.Url;
                new ConfigProvider().Save(new DropboxConfig { AccessToken = "token" });
                new ConfigProvider().Save(new DropboxBackupConfig { BackupFolderPath = "/Backups/", BackupEveryNDays = 7 });

                var manager = new DropboxBackupManager();
                var progress = new List<long>();
                manager.CurrentProgress += (sender, e) => progress.Add(e.Progress);
                Assert.True(manager.BackupAsync().Result);
                string name = Path.GetFileName(Assert.Single(dropbox.Files.Keys, k => k.StartsWith("/Backups/backup-")));
                Assert.Equal(100, progress.Last());
                var saved = new DropboxBackupConfig();
                new ConfigProvider().Get(saved);
                Assert.Equal(DateTime.Today, saved.LastBackupDate.Date);

                Assert.Equal(new[] { name }, new DropboxBackupManager().ListBackupsAsync().Result);
                db.Context.ExecuteCommand("DELETE FROM Items WHERE KeyId = 'B';");
                Assert.True(new DropboxBackupManager().RestoreAsync(name).Result);
                Assert.Equal(1L, Convert.ToInt64(db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM Items WHERE KeyId = 'B';")));
                Assert.False(new DropboxBackupManager().RestoreAsync("missing.zip").Result);
            }
        }

        [Fact]
        public void InventoryCountSheetListsTheStockControlledItemsInTheImportsColumnOrder()
        {
            using (var db = new SalesDatabase())
            {
                ItemBE item = new ItemProvider(db.Context).GetAll().Single(x => x.KeyId == "A");
                item.StockControl = true;
                item.Barcode = "5601234";
                new ItemProvider(db.Context).Save(item, false);

                DataTable sheet = new ItemStockProvider().GetInventoryCheckList(new DateTime(2026, 3, 1), 1);

                DataRow row = Assert.Single(sheet.Rows.Cast<DataRow>());
                Assert.Equal(new object[] { "A", "Item A", "5601234", 0m, 0m, new DateTime(2026, 3, 1) },
                    new[] { row[2], row[3], row[4], row[7], row[8], row[10] });
            }
        }

        /// <summary>
        /// The inventory export window (ItemInventoryExportUI): in its folder chooser, browsing a folder, the folder "stock"
        /// in it highlighted and Open pressed puts the sheet's file in "stock".
        /// </summary>
        [Fact]
        public void InventoryExportFileGoesInTheFolderHighlightedInTheChooser()
        {
            string images = Constant.PathImage, parent = Path.Combine(Path.GetTempPath(), "xrest-export-" + Guid.NewGuid().ToString("N"));
            string stock = Directory.CreateDirectory(Path.Combine(parent, "stock")).FullName;
            using (new SalesDatabase())
            {
                Constant.PathImage = Path.Combine(SalesDatabase.PartFolder("036_XRest"), "images") + Path.DirectorySeparatorChar;
                global::XRest.ItemInventoryExportUI export = null;
                try
                {
                    Gtk.Application.Init();
                    global::XRest.SkinBO.GetInstance().LoadSkin();
                    export = new global::XRest.ItemInventoryExportUI(new Gtk.Window("POS"));
                    // The chooser runs modally: it is answered from the main loop once it has read the folder.
                    GLib.Timeout.Add(100, () =>
                    {
                        Gtk.FileChooserDialog chooser = Gtk.Window.ListToplevels().OfType<Gtk.FileChooserDialog>().SingleOrDefault(w => w.Visible);
                        if (chooser == null)
                            return true;
                        chooser.SetCurrentFolder(parent);
                        GLib.Timeout.Add(1000, () =>
                        {
                            chooser.SelectFilename(stock);
                            GLib.Timeout.Add(500, () =>
                            {
                                chooser.Respond(Gtk.ResponseType.Ok);
                                return false;
                            });
                            return false;
                        });
                        return false;
                    });
                    PosSessionJobTests.Field<global::XRest.XDctrButtonWT>(export, "buttonFind").Click();
                    Assert.Equal(stock, Path.GetDirectoryName(PosSessionJobTests.Field<global::XRest.EntryXD>(export, "entryFile").Text));
                }
                finally
                {
                    export?.Destroy();
                    Constant.PathImage = images;
                    Directory.Delete(parent, true);
                }
            }
        }

        [Fact]
        public void InventoryImportCreatesTheInventoryDocumentTypeWhenNoneExists()
        {
            using (new SalesDatabase())
            {
                var provider = new DocumentTypeProvider();
                Assert.Empty(provider.GetInventoryDocumentsList());
                provider.CreateDefaultInventoryDocuments();
                XConfigDocumentsTypesBE type = Assert.Single(provider.GetInventoryDocumentsList());
                Assert.Equal("INV", type.KeyId);
            }
        }
    }
}
