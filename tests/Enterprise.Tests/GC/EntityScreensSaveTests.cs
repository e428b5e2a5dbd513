using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's entity screens on MariaDB (the entity lists of the ribbon, then every other EntityViewModel of
    /// RalnoRa.GC.Core, which a licence with modules shows): each makes a new record (NewEntity), is given its key, its
    /// texts and the fields it requires, saves it (SaveEntity), and its presenter lists it back with them; its text is
    /// then edited and saved again and listed back; and after the configuration lists are read again, as at a new start,
    /// a new screen's presenter still lists every record as saved.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class EntityScreensSaveTests
    {
        private static readonly string[] KeyNames = { "KeyId", "Code" };
        private static readonly string[] TextNames = { "Description", "ShortDescription", "Name", "Abbreviation", "Priority" };

        /// <summary>The other fields a screen requires before it saves (the customer C1 and item A are the database's own; ~ names the screen's own, as its view sets it; {text} and {key} are the record's; a function reads what the screen or an earlier record gives).</summary>
        private static readonly Dictionary<string, object[]> Required = new Dictionary<string, object[]>
        {
            { "CustomerViewModel", new object[] { "Address", "Rua 2", "PostalCode", "4000-001", "City", "Porto", "Vat", "999999990" } },
            { "EntityContactsViewModel", new object[] { "EntityKeyId", "C1" } },
            { "EntityAddressViewModel", new object[] { "~EntityKeyId", "C1", "AddressType", 1, "AddressLine1", "Rua 1", "State", "Douro" } },
            { "ItemViewModel", new object[] { "GroupId", 1, "ShortName1", "Sweep" } },
            { "CovenantsAgreementGenericViewModel", new object[] { "DocumentType", 1, "PeriodicityType", 3, "PeriodicityValue", 1, "~MonthlyValue", 1, "~PrevCustomerKeyId", "{text}", "ItemList", new List<CovenantAgreementItem> { new CovenantAgreementItem { ItemKeyId = "A", Description = "Item A" } } } },
            { "ItemUnitsViewModel", new object[] { "ShortName", "SU" } },
            { "LoadUnloadAddressViewModel", new object[] { "PostalCode", "4000-001", "City", "Porto" } },
            { "FixedExpensesAndRevenuesViewModel", new object[] { "Amount", 10m } },
            { "CountriesViewModel", new object[] { "Id", 900 } },
            { "RegionsViewModel", new object[] { "CountryId", 900 } },
            { "XConfigTaxesCodeViewModel", new object[] { "Id", 90 } },
            { "XConfigTaxesViewModel", new object[] { "TaxCode", "SW" } },
            { "CrmStateViewModel", new object[] { "State", "Sweep state" } },
            { "DynamicReportViewModel", new object[] { "~SQLQuery", "select KeyId, Name from Entities" } },
            { "InterventionMainViewModel", new object[] { "Status", "Open", "Type", "Visit", "EntityKeyId", "C1", "UserId", 1 } },
            { "InterventionViewModel", new object[] { "Status", "Open", "Type", "Visit", "EntityKeyId", "C1", "UserId", 1 } },
            { "CrmEditViewModel", new object[] { "CustomerKeyId", "C1", "CustomerName", "Customer", "Obs", "Sweep notes", "StateId", (Func<object, object>)(x => CrmStateId()) } },
            { "FamiliesViewModel", new object[] { "~SelectedFamily", (Func<object, object>)(x => ((FamiliesViewModel)x).AllFamilies[0]) } },
            { "EntityContractViewModel", new object[] { "Observation", "Sweep contract", "~EntityKeyId", "C1", "~ContractTypeId", (Func<object, object>)(x => ((RalnoRa.ViewModel.EntityContractViewModel)x).ContractTypes[0].Id),
                "~ContractGroupId", (Func<object, object>)(x => ((RalnoRa.ViewModel.EntityContractViewModel)x).ContractGroups[0].Id) } },
            { "SerialNumberTypeViewModel", new object[] { "Identifier1", "SN" } },
            { "PointsViewModel", new object[] { "~PointsBase", 1m } },
            { "XDfreeViewModel", new object[] { "~PreviousKeyId", "{key}" } },
            { "XDfreeViewModel01", new object[] { "~PreviousKeyId", "{key}" } },
            { "XDfreeViewModel02", new object[] { "~PreviousKeyId", "{key}" } },
            { "XDfreeViewModel03", new object[] { "~PreviousKeyId", "{key}" } },
        };

        /// <summary>The screens left out, each with why.</summary>
        private static readonly Dictionary<string, string> Skipped = new Dictionary<string, string>
        {
            { "XConfigDocumentsTypesViewModel", "a new document type needs a licence module (CanChangeDocumentType), which stays in force" },
            { "XConfigDocumentsSeriesViewModel", "a new series needs a licence module (CanChangeDocumentSeries), which stays in force" },
            { "XDTaskSchedulerViewModel", "it reads the task scheduler service's tasks (AllTaskSchedulers), null without that service" },
            { "BankAccountViewModel", "it is made by the bank's screen, for that bank" },
            { "CovenantsAgreementViewModel", "it is made by the customer's screen, for that customer" },
            { "ItemBatchViewModel", "it is made by a document line, for its stock flow" },
            { "SerialNumberViewModel", "it is made by a document line, for its stock flow" },
            { "ProductionOrderViewModel", "an order needs the item lines its view picks" },
            { "AccountCategoriesViewModel", "a category is saved under the node its view's tree selects" },
            { "AdvancedDiscountViewModel", "an offer needs its template, days and terminals; AdvancedDiscountJobTests saves one" },
            { "CrmHistoryViewModel", "it starts a record only for the customer its CRM screen opens it on; CrmEditViewModel saves the same records" },
            { "DynamicChartViewModel", "a chart needs the dynamic report its view picks" },
            { "DynamicDashboardConfigViewModel", "its save takes its view's layout command (param.Action)" },
            { "ManualCheckingAccountViewModel", "a manual account document needs the series and document its view sets up" },
            { "RMAViewModel", "an RMA needs the equipment it returns" },
            { "XConfigTaxGroupViewModel", "a tax group has no text of its own: it is the tax, code and region its view picks" },
            { "XConfigDocumentsCountersViewModel", "a counter has no text of its own: it is the document and series its view picks" },
            { "ServiceOrderViewModel", "a service order needs the assistance type, customer and equipment its view picks" },
        };

        [Fact]
        public void EveryRibbonEntityScreenSavesAndReadsBackItsRecord()
        {
            if (!SalesDatabase.MySqlConfigured()) return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            UserBE previousUser = SystemSettings.CurrentUser;
            Dictionary<int, ItemAttribute> previousAttributes = GlobalVars.GlobalDicItemAttribute;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    AssetsGroupsPermissionsProvider.SetDatabaseContext(Db.CurrentDatabase);
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    var main = new MainWindowViewModel(null, new RalnoRa.ViewModel.SchedulerViewModel(), new RalnoRa.ViewModel.UserTasksViewModel());
                    List<Type> screens = Buttons(main.Menu.Items).Select(x => x.CommandParameter)
                        .Where(x => x?.Parameter1 == typeof(EntityListViewModel) && x.Parameter2 != null).Select(x => x.Parameter2).ToList();
                    Assert.NotEmpty(screens);
                    // The ribbon of a licence without modules shows only some of the lists: the other entity screens follow.
                    screens = screens.Concat(typeof(EntityListViewModel).Assembly.GetTypes().Where(x => !x.IsAbstract && IsEntityScreen(x)))
                        .Where(x => !Skipped.ContainsKey(x.Name)).Distinct().ToList();

                    var faults = new List<string>();
                    var saved = new Dictionary<Type, Dictionary<string, string>>();
                    int number = 0;
                    foreach (Type screen in screens)
                    {
                        number++;
                        dispatcher.Messages.Clear();
                        string step = "make";
                        try
                        {
                            var model = MakeScreen(screen);
                            step = "new";
                            screen.GetMethod("NewEntity", new[] { typeof(CommandParameter) }).Invoke(model, new object[] { null });
                            object entity = model.BaseModel;
                            if (entity == null) { faults.Add(screen.Name + ": no record after NewEntity"); continue; }
                            var given = new Dictionary<string, string>();
                            foreach (PropertyInfo property in entity.GetType().GetProperties().Where(x => x.PropertyType == typeof(string) && x.CanWrite && x.GetIndexParameters().Length == 0))
                                if (KeyNames.Contains(property.Name) && string.IsNullOrEmpty((string)property.GetValue(entity)))
                                    given[property.Name] = "K" + number;
                                else if (TextNames.Contains(property.Name))
                                    given[property.Name] = "Sweep " + number;
                            foreach (KeyValuePair<string, string> value in given)
                                entity.GetType().GetProperty(value.Key).SetValue(entity, value.Value);
                            if (Required.TryGetValue(screen.Name, out object[] required))
                                for (int i = 0; i < required.Length; i += 2)
                                    if (((string)required[i]).StartsWith("~"))
                                        screen.GetProperty(((string)required[i]).Substring(1)).SetValue(model, Equals(required[i + 1], "{text}") ? "Sweep " + number
                                            : Equals(required[i + 1], "{key}") ? "K" + number : required[i + 1] is Func<object, object> value ? value(model) : required[i + 1]);
                                    else
                                    {
                                        entity.GetType().GetProperty((string)required[i]).SetValue(entity, required[i + 1] is Func<object, object> value ? value(model) : required[i + 1]);
                                        if (required[i + 1] is string written)
                                            given[(string)required[i]] = written;
                                    }

                            step = "save new";
                            screen.GetMethod("SaveEntity", new[] { typeof(CommandParameter) }).Invoke(model, new object[] { null });
                            step = "read new";
                            string missing = ReadBack(model.BasePresenter, given);
                            if (missing != null) { faults.Add(screen.Name + ": new record not read back (" + missing + ") " + string.Join(" | ", dispatcher.Messages)); continue; }

                            string text = TextNames.FirstOrDefault(given.ContainsKey);
                            saved[screen] = given;
                            if (text == null) continue;
                            dispatcher.Messages.Clear();
                            given[text] = "Edited " + number;
                            // A screen that starts a blank record after saving edits the stored one as its list opens it.
                            entity = model.BaseModel;
                            if (entity == null || !Matches(entity, given.Where(x => x.Key != text)))
                            {
                                object stored = Find(model.BasePresenter, given.Where(x => x.Key != text));
                                model.BaseSetModel(stored);
                                // A screen whose view hands it the record (SetEntity) is given it so.
                                if (stored != null && !Matches(model.BaseModel ?? new object(), given.Where(x => x.Key != text)))
                                    screen.GetMethods().FirstOrDefault(x => x.Name == "SetEntity" && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == stored.GetType())?.Invoke(model, new[] { stored });
                                entity = model.BaseModel;
                            }
                            entity.GetType().GetProperty(text).SetValue(entity, given[text]);
                            step = "save edit";
                            screen.GetMethod("SaveEntity", new[] { typeof(CommandParameter) }).Invoke(model, new object[] { null });
                            step = "read edit";
                            missing = ReadBack(model.BasePresenter, given);
                            if (missing != null) faults.Add(screen.Name + ": edited record not read back (" + missing + ") " + string.Join(" | ", dispatcher.Messages));
                        }
                        catch (Exception e)
                        {
                            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                            faults.Add(screen.Name + ": " + step + ": " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0] + " " + string.Join(" | ", dispatcher.Messages));
                        }
                    }

                    // What was stored, as the back office reads it at its next start.
                    GlobalVars.LoadInitialConfigurations();
                    foreach (KeyValuePair<Type, Dictionary<string, string>> record in saved)
                    {
                        try
                        {
                            var model = MakeScreen(record.Key);
                            string missing = ReadBack(model.BasePresenter, record.Value);
                            if (missing != null) faults.Add(record.Key.Name + ": not read back after a new start (" + missing + ")");
                        }
                        catch (Exception e)
                        {
                            faults.Add(record.Key.Name + ": read after a new start: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0]);
                        }
                    }
                    Assert.True(faults.Count == 0, string.Join("\n", faults));
                }
            }
            finally
            {
                MainWindowViewModel.GetMainMenuDelegate = null;
                MessageDispatcher.Dispatcher = previous;
                SystemSettings.CurrentUser = previousUser;
                GlobalVars.GlobalDicItemAttribute = previousAttributes;
            }
        }

        /// <summary>
        /// A sales zone is saved with the salesman picked from its screen's sellers also when the employee list is not
        /// loaded (the sellers are then the users read from the database).
        /// </summary>
        [Fact]
        public void ASalesZoneIsSavedWithItsSalesmanWithoutTheEmployeeList()
        {
            if (!SalesDatabase.MySqlConfigured()) return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            UserBE previousUser = SystemSettings.CurrentUser;
            List<UserBE> previousEmployees = GlobalVars.GlobalListEmployee;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (var db = new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    new UserProvider().Save(new UserBE { Id = 41, Name = "Ana", Profile = UserProfile.Seller }, true);
                    GlobalVars.GlobalListEmployee = null;

                    var screen = new SalesZoneViewModel();
                    screen.NewEntity(null);
                    screen.SalesZone.Name = "North";
                    screen.SalesZone.Description = "North zone";
                    screen.DefaultSalesmanId = screen.ListSellers.Single(x => x.Name == "Ana").Id;
                    screen.SaveEntity(null);

                    Assert.Equal(41, new SalesZoneProvider(db.Context).GetAll().Single(x => x.Name == "North").DefaultSalesmanId);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
                SystemSettings.CurrentUser = previousUser;
                GlobalVars.GlobalListEmployee = previousEmployees;
            }
        }

        /// <summary>A screen made without arguments, or with false where its only constructor takes a flag.</summary>
        private static ViewModelBase MakeScreen(Type screen) =>
            (ViewModelBase)(screen.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(screen) : Activator.CreateInstance(screen, false));

        /// <summary>A CRM state for a CRM record (one is stored when there is none).</summary>
        private static int CrmStateId()
        {
            var crm = new CrmUtilitiesProvider();
            if (crm.GetAllStates().Count == 0)
                crm.SaveState(new CrmState { Id = crm.GetNextStateFreeId(), State = "Open" }, true);
            return crm.GetAllStates().First().Id;
        }

        /// <summary>Null when the presenter lists a record with the values given, else what it lacks.</summary>
        private static string ReadBack(PresenterBase presenter, Dictionary<string, string> given)
        {
            IList all = presenter.GetAll(true);
            if (all == null) return "no list";
            return Find(presenter, given) != null ? null : string.Join(", ", given.Select(x => x.Key + "=" + x.Value)) + " among " + all.Count;
        }

        private static object Find(PresenterBase presenter, IEnumerable<KeyValuePair<string, string>> given)
        {
            return presenter.GetAll(true)?.Cast<object>().FirstOrDefault(x => x != null && Matches(x, given));
        }

        private static bool Matches(object entity, IEnumerable<KeyValuePair<string, string>> given)
        {
            return given.All(x => Equals(entity.GetType().GetProperty(x.Key)?.GetValue(entity), x.Value));
        }

        private static bool IsEntityScreen(Type type)
        {
            for (Type t = type.BaseType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EntityViewModel<>))
                    return true;
            return false;
        }

        private static IEnumerable<MenuButton> Buttons(IEnumerable<MenuItem> items)
        {
            foreach (MenuItem item in items)
            {
                if (item is MenuButton button)
                    yield return button;
                IEnumerable<MenuItem> children = item is MenuGroup group ? group.Items : item is SplitMenuButton split ? split.Items : null;
                if (children != null)
                    foreach (MenuButton child in Buttons(children))
                        yield return child;
            }
        }
    }
}
