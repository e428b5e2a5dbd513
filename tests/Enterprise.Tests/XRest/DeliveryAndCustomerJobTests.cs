using System;
using System.IO;
using System.Reflection;
using Enterprise.Tests.Core;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// Customer and delivery jobs as the POS runs them, on a SQLite sales database, behind the
    /// licence check: a customer saved from the customer screen (CustomerUI) and applied to the
    /// sale as the customer chooser applies it (MainWindow.SetCustomer): the order sent to the open
    /// table (ENVIA) carries it on the lines the bill is made of.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DeliveryAndCustomerJobTests : IDisposable
    {
        private readonly SalesDatabase _database = new SalesDatabase();
        private readonly string _images = Constant.PathImage;
        private readonly Entity _customer = GlobalVars.GlobalCustomer;
        private readonly int _board = GlobalVars.GlobalBoardNumber;
        private readonly System.Collections.Generic.List<XConfigDocumentsPrintersBE> _printers = GlobalVars.GlobalListPrintersENVIA;

        public DeliveryAndCustomerJobTests()
        {
            // The POS's own images (its screens load their button pictures when built).
            Constant.PathImage = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "036_XRest", "images")) + Path.DirectorySeparatorChar;
            Gtk.Application.Init();
            SkinBO.GetInstance().LoadSkin();
            IniFile.TerminalConfiguration = IniFile.TerminalConfiguration ?? new TerminalBE();
            // The delivery configuration, as its screen saves it, and the regions the main window loads.
            new DeliveryProvider(_database.Context).DeliveryConfigInsert(new DeliveryConfigBE { Id = 1, City = "Porto", FractionatedName = "", PromotionText = "" });
            GlobalVars.GlobalListDeliveryRegion = new DeliveryRegionProvider().GetAll();
        }

        public void Dispose()
        {
            GlobalVars.GlobalCustomer = _customer;
            GlobalVars.GlobalBoardNumber = _board;
            GlobalVars.GlobalListPrintersENVIA = _printers;
            DbContexts.PrinterOrder = null;
            Constant.PathImage = _images;
            _database.Dispose();
        }

        private static void Type(object screen, string entry, string text) =>
            ((Gtk.Entry)screen.GetType().GetField(entry, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen)).Text = text;

        [Fact]
        public void CustomerSavedOnTheCustomerScreenIsCarriedByTheSale()
        {
            var parent = new Gtk.Window("POS");
            var screen = new CustomerUI(parent);
            Type(screen, "entryNumber", "C77");
            Type(screen, "entryName", "Ana Lima");
            Type(screen, "entryNif", "501964843");
            Type(screen, "entryAddress", "Rua Nova 5");
            Type(screen, "entryPostalCode", "4000-001");
            Type(screen, "entryCity", "Porto");
            typeof(CustomerUI).GetMethod("OnBtSaveClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, new object[] { null });
            screen.Destroy();

            Entity saved = new EntityProvider(_database.Context).Get("C77");
            Assert.Equal("Ana Lima", saved.Name);

            // Table 5 is open on the screen and the customer applied to it.
            GlobalVars.GlobalBoardNumber = 5;
            global::XRest.MainWindow.SetCustomer("C77");
            DbContexts.PrinterOrder = _database.Context;
            GlobalVars.GlobalListPrintersENVIA = new System.Collections.Generic.List<XConfigDocumentsPrintersBE>();
            ItemBE item = new ItemProvider(_database.Context).Get("A");
            new SalesDocumentProvider(_database.Context).DocumentBodyInsert(new DocumentBodyBO(_database.Context).GetDocumentBody(5, item, 1m, 10m, GlobalVars.GlobalEmployeeNumber), "TmpDocumentsBodys" + IniFile.Terminal);
            ItemsSelectionWT.GetInstance().ENVIA(_database.Context, 5, GlobalVars.GlobalEmployeeNumber);

            var header = new DocumentHeaderBE();
            new DocumentBodyBO(_database.Context).GetHeaderAndBodysFromTable(5, 1, 1, ref header, out var lines);
            Assert.Equal("C77", Assert.Single(lines).EntityKeyId);
            Assert.Equal(10m, header.Total);
        }
    }
}
