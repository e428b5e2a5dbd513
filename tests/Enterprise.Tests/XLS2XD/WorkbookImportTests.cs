using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Enterprise.Tests.Core;
using GemBox.Spreadsheet;
using RalnoRa.Business.Brazil;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XLS2XD;
using Xunit;

namespace Enterprise.Tests.XLS2XD
{
    [Collection(CoreSettingsCollection.Name)]
    public class WorkbookImportTests
    {
        /// <summary>
        /// The importer behind its licence check (its window's widgets and providers set up as its
        /// start does after the check), on a database of its own: a workbook of one customer, one
        /// family, one item and one Brazil fiscal row, its sheets named in the language that ships
        /// with the program, is analysed (one row each) and imported; the
        /// customer, family, item and the item's fiscal data are read back from the database. An
        /// empty file is refused when opened.
        /// </summary>
        [Fact]
        public void WorkbookIsAnalysedAndImportedAndAnEmptyFileRefused()
        {
            string previous = Directory.GetCurrentDirectory();
            Languages previousLanguage = Localization.Language;
            string previousLang = IniFile.Lang;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xls2xd-" + Guid.NewGuid().ToString("N"))).FullName;
            using (var db = new SalesDatabase())
            {
                try
                {
                    // The sheets are named in the program's language (phrases 30017, 72 and 900): the language package
                    // that ships in 008_XLS2XD/cfg, loaded for the LANG of a default xd.ini as the program loads it.
                    foreach (string file in new[] { LanguageSetup.PackageFile, "xd.lng" })
                        File.Copy(Path.Combine(SalesDatabase.PartFolder("008_XLS2XD"), "cfg", file), Path.Combine(Constant.PathConfig, file));
                    LanguageSetup.CurrentPackage = null;
                    Localization.Language = new Languages(IniFile.Lang);
                    Directory.SetCurrentDirectory(folder);
                    File.WriteAllText("NCM.csv", "codigo;ex;tipo;descricao;nacional;importado;estadual;municipal;inicio;fim;chave;versao\n22030000;;0;Cervejas;13;15;18;0;01/01/2024;31/12/2030;X;1\n");
                    var book = new ExcelFile();
                    Sheet(book, "Customers", 23, "C9", "Cliente Nove", "123456789", "", "Rua Um", "Centro", "1", "", "SP", "Campinas", "BR", "13010", "", "", "", "", "", "", "0");
                    Sheet(book, "Family", 7, "5", "0", "Bebidas");
                    Sheet(book, "Item", 31, "X1", "Cerveja", "", "2.5", "", "", "", "", "", "5", "1");
                    Sheet(book, "Fiscal Brasil", 27, "X1", "5102", "22030000", "N", "0", "0", "0", "0", "0", "0", "0", "0", "0", "0", "0", "0", "4");
                    book.Save("XLS2XD.xls");
                    File.WriteAllText("empty.xls", "");

                    global::XLS2XD.MainWindow importer = BehindTheLicence();
                    importer.CheckArgs(new[] { "/FilePath=" + Path.Combine(folder, "XLS2XD.xls") });
                    Assert.True(importer.OpenExcelFile());
                    Assert.True(importer.LoadData());
                    Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { importer._dtCustomers.Rows.Count, importer._dtItemsGroups.Rows.Count, importer._dtItems.Rows.Count, importer._dtFiscalItems.Rows.Count });
                    importer.ExecuteCustomers();

                    Entity customer = new EntityProvider(db.Context).Get("C9");
                    Assert.Equal(("Cliente Nove", "Campinas"), (customer.Name, customer.City));
                    Assert.Equal("Bebidas", new ItemGroupProvider(db.Context).Get(5).Description);
                    ItemBE item = new ItemProvider(db.Context).Get("X1");
                    Assert.Equal(("Cerveja", 2.5m, 5), (item.Description, item.RetailPrice1, item.GroupId));
                    ItemTaxesBrazil fiscal = new ItemTaxesBrazilProvider(db.Context).Get("X1");
                    Assert.Equal((5102, 22030000), (fiscal.Cfop, fiscal.NcmCode));

                    // The empty file: the importer says so in its error dialog (closed here) and refuses it.
                    importer.CheckArgs(new[] { "/FilePath=" + Path.Combine(folder, "empty.xls") });
                    string refusal = null;
                    uint watcher = GLib.Timeout.Add(100, () =>
                    {
                        foreach (Gtk.Window shown in Gtk.Window.ListToplevels())
                            if (shown is Gtk.MessageDialog dialog && dialog.Visible)
                            {
                                refusal = dialog.Text;
                                dialog.Respond(Gtk.ResponseType.Close);
                            }
                        return true;
                    });
                    bool opened = importer.OpenExcelFile();
                    GLib.Source.Remove(watcher);
                    Assert.False(opened);
                    Assert.NotNull(refusal);
                    importer.Destroy();
                }
                finally
                {
                    LanguageSetup.CurrentPackage = null;
                    Localization.Language = previousLanguage;
                    IniFile.Lang = previousLang;
                    Directory.SetCurrentDirectory(previous);
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// The workbook analysed last is the one imported: its Brazil fiscal row, whose item key is typed in lower
        /// case after a space, replaces the row of the workbook analysed before it, and the item gets its data.
        /// </summary>
        [Fact]
        public void LastAnalysedWorkbookGivesTheItemItsFiscalRow()
        {
            string previous = Directory.GetCurrentDirectory();
            Languages previousLanguage = Localization.Language;
            string previousLang = IniFile.Lang;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xls2xd-" + Guid.NewGuid().ToString("N"))).FullName;
            using (var db = new SalesDatabase())
            {
                try
                {
                    foreach (string file in new[] { LanguageSetup.PackageFile, "xd.lng" })
                        File.Copy(Path.Combine(SalesDatabase.PartFolder("008_XLS2XD"), "cfg", file), Path.Combine(Constant.PathConfig, file));
                    LanguageSetup.CurrentPackage = null;
                    Localization.Language = new Languages(IniFile.Lang);
                    Directory.SetCurrentDirectory(folder);
                    File.WriteAllText("NCM.csv", "codigo;ex;tipo;descricao;nacional;importado;estadual;municipal;inicio;fim;chave;versao\n22030000;;0;Cervejas;13;15;18;0;01/01/2024;31/12/2030;X;1\n");
                    global::XLS2XD.MainWindow importer = BehindTheLicence();
                    foreach (var (name, key, cfop) in new[] { ("first.xls", "X1", "5102"), ("second.xls", " x1", "5405") })
                    {
                        var book = new ExcelFile();
                        Sheet(book, "Family", 7, "5", "0", "Bebidas");
                        Sheet(book, "Item", 31, "X1", "Cerveja", "", "2.5", "", "", "", "", "", "5", "1");
                        Sheet(book, "Fiscal Brasil", 27, key, cfop, "22030000", "N", "0", "0", "0", "0", "0", "0", "0", "0", "0", "0", "0", "0", "4");
                        book.Save(name);
                        importer.CheckArgs(new[] { "/FilePath=" + Path.Combine(folder, name) });
                        Assert.True(importer.OpenExcelFile());
                        Assert.True(importer.LoadData());
                    }
                    importer.ExecuteCustomers();

                    Assert.Equal(5405, new ItemTaxesBrazilProvider(db.Context).Get("X1").Cfop);
                    importer.Destroy();
                }
                finally
                {
                    LanguageSetup.CurrentPackage = null;
                    Localization.Language = previousLanguage;
                    IniFile.Lang = previousLang;
                    Directory.SetCurrentDirectory(previous);
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>A sheet of the given width with a header row and one row of values (the rest empty).</summary>
        private static void Sheet(ExcelFile book, string name, int columns, params string[] values)
        {
            var table = new DataTable();
            for (int c = 0; c < columns; c++)
                table.Columns.Add("C" + c);
            var row = new object[columns];
            for (int c = 0; c < columns; c++)
                row[c] = c < values.Length && values[c].Length > 0 ? values[c] : (object)DBNull.Value;
            table.Rows.Add(row);
            book.Worksheets.Add(name).InsertDataTable(table, "A1", true);
        }

        /// <summary>
        /// The importer's window as its start leaves it once the licence file is found: the window
        /// and its widgets, and the providers of the database.
        /// </summary>
        private static global::XLS2XD.MainWindow BehindTheLicence()
        {
            Gtk.Application.Init();
            var window = (global::XLS2XD.MainWindow)FormatterServices.GetUninitializedObject(typeof(global::XLS2XD.MainWindow));
            typeof(Gtk.Window).GetConstructor(new[] { typeof(Gtk.WindowType) }).Invoke(window, new object[] { Gtk.WindowType.Toplevel });
            typeof(global::XLS2XD.MainWindow).GetMethod("Build", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
            window._dicFiscalItems = new Dictionary<string, ItemTaxesBrazil>();
            window._itemControl = new ItemProvider();
            window._itemGroupControl = new ItemGroupProvider();
            window._customerControl = new EntityProvider();
            window._xconf = new XConfigProvider().Get(IniFile.ConfigID);
            window._taxCodeControl = new TaxCodeProvider();
            typeof(global::XLS2XD.MainWindow).GetField("_fiscalTaxesBrazilProvider", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(window, new FiscalTaxesBrazilProvider());
            return window;
        }
    }
}
