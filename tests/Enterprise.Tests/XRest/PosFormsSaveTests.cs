using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using XRest;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The POS's configuration forms save on the SQLite sales database as the forms call their providers:
    /// a new record (with Id 0 where the form leaves it to the database) and then an edited one, read back.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PosFormsSaveTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        [Fact]
        public void FormsStoreNewAndEditedRecords()
        {
            var failures = new List<string>();
            void Case(string name, Func<string> check)
            {
                try { string failure = check(); if (failure != null) failures.Add(name + ": " + failure); }
                catch (Exception e) { failures.Add(name + ": " + e.GetType().Name + " " + e.Message); }
            }
            DbUniversal db = _db.Context;

            // UserUI: a new user is saved, then opened again (the login and the user form load it by Id).
            Case("User", () =>
            {
                var users = new UserProvider();
                int id = Convert.ToInt32(users.GetNextFreeUserId()[0]);
                users.Save(new UserBE { Id = id, Name = "Maria", GroupId = 1, Password = "" }, true);
                UserBE user = users.Get(id);
                if (user?.Name != "Maria") return "new " + user?.Name;
                user.Name = "Maria Silva";
                users.Save(user, false);
                return users.Get(id)?.Name == "Maria Silva" ? null : "edited";
            });

            // ItemAttributeConfigUI: the attribute and its values on a clone of the database, in one transaction.
            Case("ItemAttribute", () =>
            {
                int id = new ItemAttributeProvider().GetNextFreeId();
                var size = new ItemAttribute { Id = id, Name = "Size", BarcodeDigits = 2 };
                size.Values.Add(new ItemAttributeValue { Id = 1, ItemAttributeId = id, Value = "S", Order = 1 });
                new ItemAttributeProvider(db.Clone()).Save(size, true);
                ItemAttribute stored = new ItemAttributeProvider().Get(id);
                if (stored?.Name != "Size" || stored.Values.Count != 1) return "new " + stored?.Values.Count;
                stored.Name = "Sizes";
                stored.Values.Add(new ItemAttributeValue { Id = 2, ItemAttributeId = id, Value = "M", Order = 2 });
                new ItemAttributeProvider(db.Clone()).Save(stored, false);
                stored = new ItemAttributeProvider().Get(id);
                if (stored?.Name != "Sizes" || stored.Values.Count != 2) return "edited " + stored?.Values.Count;
                return new ItemAttributeProvider(db.Clone()).Delete(stored) && new ItemAttributeProvider().Get(id) == null ? null : "deleted";
            });

            // ItemUI: a new item that is a scheduler resource, saved by the item provider on a clone of the database.
            Case("ItemResource", () =>
            {
                var room = new ItemBE { KeyId = "ROOM", Description = "Room", RetailPrice1 = 20m, Tax1 = 1, GroupId = 1, IsSchedulerResource = true, SchedulerResource = Guid.NewGuid() };
                new ItemProvider(db.Clone()).Save(room, true);
                if (new ItemProvider(db).Get("ROOM")?.Description != "Room") return "new";
                if (new SchedulerResourceProvider(db).Get(room.SchedulerResource.ToString())?.Name != "Room") return "new resource";
                room.Description = "Meeting room";
                new ItemProvider(db.Clone()).Save(room, false);
                return new ItemProvider(db).Get("ROOM")?.Description == "Meeting room" ? null : "edited";
            });

            // XConfigDocumentsTypesUI's duplicate: a copy of a type with Id 0 and its own key, twice.
            Case("DocumentType", () =>
            {
                var types = new DocumentTypeProvider();
                XConfigDocumentsTypesBE invoice = types.Get("FT");
                foreach (string key in new[] { "FT2", "FT3" })
                {
                    XConfigDocumentsTypesBE copy = invoice.Clone();
                    copy.Id = 0;
                    copy.KeyId = key;
                    types.Save(copy, true);
                }
                XConfigDocumentsTypesBE second = types.Get("FT2"), third = types.Get("FT3");
                if (second == null || third == null || second.Id == 0 || second.Id == third.Id) return "new " + second?.Id + " " + third?.Id;
                second.Description = "Fatura 2";
                types.Save(second, false);
                return types.Get(second.Id)?.Description == "Fatura 2" && types.Get("FT").Description == invoice.Description ? null : "edited";
            });

            // ReasonsCancellationUI: new reasons go with Id 0.
            Case("ReasonsCancellation", () =>
            {
                var reasons = new ReasonsCancellationProvider();
                reasons.Insert(new ReasonsCancellationBE { Id = 0, Description = "Erro" });
                reasons.Insert(new ReasonsCancellationBE { Id = 0, Description = "Cliente" });
                List<ReasonsCancellationBE> all = reasons.GetAll();
                if (all.Count != 2 || all[0].Id == 0 || all[0].Id == all[1].Id) return "new " + all.Count;
                all[0].Description = "Erro de registo";
                reasons.Update(all[0]);
                return reasons.Get(all[0].Id)?.Description == "Erro de registo" ? null : "edited";
            });

            // XConfigTaxGroupUI: a new group has Id 0; an edit replaces it.
            Case("TaxGroup", () =>
            {
                var groups = new TaxGroupProvider(db);
                groups.Save(new XConfigTaxGroupBE { TaxCodeId = 99, TaxTypeKeyId = "IVA", RegionId = 1, TaxId = 1 }, true);
                XConfigTaxGroupBE group = groups.GetAll().Find(g => g.TaxCodeId == 99);
                if (group == null || group.Id == 0) return "new " + group?.Id;
                group.TaxId = 2;
                groups.Save(group, false);
                return groups.GetAll().Find(g => g.TaxCodeId == 99)?.TaxId == 2 ? null : "edited";
            });

            // XConfigPizzaUI: a new rule (Id 0) and its items; an edit writes the items again.
            Case("PizzaConfig", () =>
            {
                var rules = RalnoRa.Business.PizzaConfigBO.GetInstance();
                var items = RalnoRa.Business.PizzaConfigItemBO.GetInstance();
                var rule = new PizzaConfigBE { ItemKeyId = "A", NumberItems = 2, SellingRules = 1, TabletTerminals = "" };
                rules.DbInsert(rule);
                rule.Id = rules.DbSelect("A")?.Id ?? 0;
                items.DbInsert(new PizzaConfigItemBE { PizzaConfigId = rule.Id, ItemKeyId = "B", Description = "B", Price = 1m, Type = (int)PizzaConfigType.Flavor });
                if (rule.Id == 0 || items.DbSelectAll(rule.Id).Count != 1) return "new " + rule.Id;
                rule.NumberItems = 3;
                rules.DbUpdate(rule);
                foreach (PizzaConfigItemBE old in items.DbSelectAll(rule.Id))
                    items.DbDelete(old);
                items.DbInsert(new PizzaConfigItemBE { PizzaConfigId = rule.Id, ItemKeyId = "B", Description = "B", Price = 1.5m, Type = (int)PizzaConfigType.Flavor });
                List<PizzaConfigItemBE> stored = items.DbSelectAll(rule.Id);
                return rules.DbSelect("A")?.NumberItems == 3 && stored.Count == 1 && stored[0].Price == 1.5m ? null : "edited " + stored.Count;
            });

            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }

        /// <summary>
        /// The points plan form (PointsConfigEditUI) on stored plans A, B and C of priorities 1, 2 and 3: A saved with
        /// priority 3 is stored as B 1, C 2, A 3.
        /// </summary>
        [Fact]
        public void PointsPlanMovedDownLeavesOnePlanPerPriority()
        {
            var settings = new PointSystemSettings();
            foreach (var (name, order) in new[] { ("A", 1), ("B", 2), ("C", 3) })
                settings.ConfigList.Add(new PointsConfig { Description = name, Order = order, Criteria = new DefaultHeaderCriteria { PointsBase = 1 } });
            new ConfigProvider().Save(settings);

            // On a copy of the program's images, as OnItemForm opens the item form.
            string images = Constant.PathImage, copy = Path.Combine(Path.GetTempPath(), "xrest-images-" + Guid.NewGuid().ToString("N"));
            PosSaleJobTests.CopyFolder(Path.Combine(SalesDatabase.PartFolder("036_XRest"), "images"), copy);
            Constant.PathImage = copy + Path.DirectorySeparatorChar;
            try
            {
                Gtk.Application.Init();
                SkinBO.GetInstance().LoadSkin();
                var form = new PointsConfigEditUI(null, settings.ConfigList[0]);
                ((Gtk.Entry)typeof(PointsConfigEditUI).GetField("entryOrder", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Text = "3";
                typeof(PointsConfigEditUI).GetMethod("OnButtonSaveClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            finally
            {
                Constant.PathImage = images;
                Directory.Delete(copy, true);
            }

            var stored = new PointSystemSettings();
            new ConfigProvider().Get(stored);
            Assert.Equal(new[] { "B 1", "C 2", "A 3" }, stored.ConfigList.OrderBy(x => x.Order).Select(x => x.Description + " " + x.Order));
        }

        /// <summary>
        /// ConfigUI's item button opens the item form (ItemUI) on the stored units of sale, the first one chosen.
        /// </summary>
        [Fact]
        public void ItemFormOpensOnTheStoredUnits()
        {
            new ItemUnitProvider().Save(new ItemUnitBE { Id = 1, Description = "Unit", ShortName = "UN" }, true);
            string unit = null;
            // Read before the form goes: the combo's entry, where the unit can be typed, goes with it.
            OnItemForm(form => unit = ((ComboBoxXD)typeof(ItemUI).GetField("cmbUnitOfSale", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).ActiveText);
            Assert.Equal("Unit", unit);
        }

        /// <summary>
        /// The item form (ItemUI) on a copy of the program's images, where it writes its buttons' thumbnails, given the steps
        /// and then closed.
        /// </summary>
        private static void OnItemForm(Action<ItemUI> steps)
        {
            string images = Constant.PathImage, copy = Path.Combine(Path.GetTempPath(), "xrest-images-" + Guid.NewGuid().ToString("N"));
            PosSaleJobTests.CopyFolder(Path.Combine(SalesDatabase.PartFolder("036_XRest"), "images"), copy);
            Constant.PathImage = copy + Path.DirectorySeparatorChar;
            try
            {
                Gtk.Application.Init();
                SkinBO.GetInstance().LoadSkin();
                var form = new ItemUI(new Gtk.Window("POS"));
                steps(form);
                form.Destroy();
            }
            finally
            {
                Constant.PathImage = images;
                Directory.Delete(copy, true);
            }
        }

        /// <summary>
        /// ItemBarcodeUI's barcode of an item's variant, as the POS finds it when scanned after the start loads the
        /// barcodes (CommandReceiver.GetTempBarcode), keeps the variant, on SQLite and on MariaDB.
        /// </summary>
        [Fact]
        public void BarcodeOfAVariantKeepsTheVariant()
        {
            string variant = ItemAttributeElement.GetKey(new List<ItemAttributeElement> { new ItemAttributeElement { ItemAttributeId = 1, ItemAttributeValueId = 2 } });
            void Check(string database)
            {
                new ItemBarcodeProvider().Save(new ItemBarcodeBE { ItemKeyId = "A", Barcode = "5601234567892", Quantity = 1m, RetailPrice = 10m, ItemAttributeCode = variant }, true);
                GlobalVars.LoadListItemBE();
                Assert.True(variant == CommandReceiver.GetTempBarcode("5601234567892").tempBarcode?.ItemAttributeCode, database);
            }
            _db.CheckAlsoOnMariaDb(Check);
        }

        /// <summary>
        /// The item form's alternative barcodes button on item A, taxed at 23 %: a barcode typed in its window
        /// (ItemBarcodeUI) with its own price 12.30 and saved stores the net price 10.00, and the quantity 1 that the
        /// window shows for a new barcode.
        /// </summary>
        [Fact]
        public void AlternativeBarcodeStoresItsPriceWithoutTax()
        {
            SaveAlternativeBarcodeOfItemA("12.30");
            ItemBarcodeBE stored = new ItemBarcodeProvider().GetAll("A").Single();
            Assert.Equal(10.00m, stored.NetPrice);
            Assert.Equal(1m, stored.Quantity);
        }

        /// <summary>
        /// In item A's alternative barcodes window, a barcode saved at 11.30, typed again (it loads), and saved at 11.87
        /// updates its own row to 11.87 and the net price 9.65, and not item B's barcode, whose row has item A's Id.
        /// </summary>
        [Fact]
        public void SavedAlternativeBarcodeLoadedAgainSavesItsNewPrice()
        {
            var provider = new ItemBarcodeProvider();
            provider.Save(new ItemBarcodeBE { ItemKeyId = "B", Barcode = "5601234567885", Quantity = 1m, RetailPrice = 5m, NetPrice = 4.07m }, true);
            Assert.Equal(new ItemProvider().Get("A").Id, provider.Get("B", "5601234567885").id);
            List<int> ids = SaveAlternativeBarcodeOfItemA("11.30", "11.87");
            Assert.Equal(new[] { ids[0] + " A 5601234567892 11.87 9.65", "1 B 5601234567885 5.00 4.07" },
                provider.GetAll().Select(x => x.id + " " + x.ItemKeyId + " " + x.Barcode + " " + x.RetailPrice.ToString("0.00") + " " + x.NetPrice.ToString("0.00")));
            Assert.Equal(ids[0], ids[1]);
        }

        /// <summary>
        /// Item A's form, its alternative barcodes button, then in that window (ItemBarcodeUI) for each price in turn: the
        /// code 5601234567892 typed (a saved one loads), the item's price unticked, the price entered and saved. Returns the
        /// code's row id after each save.
        /// </summary>
        private List<int> SaveAlternativeBarcodeOfItemA(params string[] prices)
        {
            void Pump() { while (Gtk.Application.EventsPending()) Gtk.Application.RunIteration(); }
            var ids = new List<int>();
            OnItemForm(form =>
            {
                PosSessionJobTests.Field<Gtk.Entry>(form, "txtKeyId").Text = "A";
                form.PopulateItem("A");
                Pump();
                PosSessionJobTests.Field<XDctrButtonWT>(form, "buttonCodBarAlter").Click();
                ItemBarcodeUI barcodes = Gtk.Window.ListToplevels().OfType<ItemBarcodeUI>().Single();
                foreach (string price in prices)
                {
                    PosSessionJobTests.Field<XDctrTextWT>(barcodes, "entryCodBar").Text = "5601234567892";
                    PosSessionJobTests.Field<System.Threading.Thread>(barcodes, "threadSearch").Join();
                    Pump();
                    PosSessionJobTests.Field<Gtk.CheckButton>(barcodes, "checkUseItemPrice").Active = false;
                    PosSessionJobTests.Field<XDctrNumbersWT>(barcodes, "entryRetailPrice").Text = price;
                    PosSessionJobTests.Field<XDctrButtonWT>(barcodes, "buttonSave").Click();
                    ids.Add(new ItemBarcodeProvider().Get("A", "5601234567892").id);
                }
                barcodes.Destroy();
            });
            return ids;
        }

        /// <summary>The item form's translations: a title in Albanian for item A is shown again on reopening, on SQLite and MariaDB.</summary>
        [Fact]
        public void ItemTranslationIsShownAgain()
        {
            _db.CheckAlsoOnMariaDb(database => Assert.True(Translated("A", ExtraDescriptionType.Item) == "Artikull", database));
        }

        /// <summary>The item group screen's translations of a saved group (kept in the groups' list as it saves it), on SQLite and MariaDB.</summary>
        [Fact]
        public void ItemGroupTranslationIsShownAgain()
        {
            _db.CheckAlsoOnMariaDb(database =>
            {
                var drinks = new ItemGroupBE { Id = 1, Description = "Drinks" };
                new ItemGroupProvider().Save(drinks, true);
                GlobalVars.GlobalListItemGroups.Add(drinks);
                Assert.True(Translated("1", ExtraDescriptionType.Family) == "Artikull", database);
            });
        }

        /// <summary>
        /// As ItemDescriptionUI does: the translations opened on the key, a title in "sq" added and saved; the title they show opened again.
        /// </summary>
        private static string Translated(string keyId, ExtraDescriptionType type)
        {
            // The screens' provider stays on the database of its first use: here it is given this check's.
            typeof(ItemDescriptionViewModel).GetField("ItemDescriptionProvider", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new ItemDescriptionProvider());
            var translations = new ItemDescriptionViewModel();
            translations.Load(keyId, type);
            translations.Translations.Add(new ItemDescription { KeyId = keyId, Type = type, IsoCode = "sq", Title = "Artikull", Description = "" });
            translations.Save();
            var reopened = new ItemDescriptionViewModel();
            reopened.Load(keyId, type);
            return reopened.Translations.Single().Title;
        }
    }
}
