/*
 * Builds the application's complete menu tree in one pass. Top-level MenuGroup pages are created,
 * filled with nested groups, split buttons, check buttons and plain buttons, and appended to _menu
 * in the order in which they are meant to appear. Each button pairs a localized caption and icons
 * with a CommandParameter and a handler. What a click opens therefore depends entirely on the
 * parameter built here: view-model types, report types, strings or ExtraData values. Many entries
 * exist only when a Utils.SolroMex module check, a client country code, a program type, a user
 * preference or an attached debugger allows it. Several sections call a Build* helper and then
 * read the field it sets. The scheduler and user-task sections take delegates and bindings from
 * _schedulerVM and _userTasksVM, so both must be assigned before this runs.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    using Utils = RalnoRa.Utils;

    partial class MainWindowViewModel
    {
        /// <summary>
        /// Every condition in this method is read once, at the moment it runs. A module,
        /// preference, country or debugger state that changes afterwards does not alter the tree
        /// until the method runs again. Items are only ever appended, never inserted, so the order
        /// of the Add calls is the order in which entries are displayed. As a partial void method
        /// it is implicitly private and returns nothing, so it reports failure only by throwing.
        /// </summary>
        partial void CreateMainMenu()
        {
            // The page is stored in _favoritesPage and added to _menu before anything else, which
            // makes it the first top-level page. The field keeps a handle to the same page after
            // this method returns. It is created empty here; CreateFavoritesMenu is only called at
            // the very end, once every other page exists.
            _favoritesPage = new MenuGroup("FavoritesPage", Utils.Localization.Language.Translate(38066));

            // Top-level pages appear in the order of the _menu.Items.Add calls. Every page that
            // follows is therefore positioned relative to this favorites page, and moving an Add
            // call moves a whole tab.
            _menu.Items.Add(_favoritesPage);

            #region XD Tables

            // mTables is created here but added to _menu only after its entities, services,
            // payments, addresses, optional extra tables and debug groups have all been attached.
            // It becomes the second top-level page.
            MenuGroup mTables = new MenuGroup("TablesMenu", Utils.Localization.Language.Translate(30002));

            // mServices is created before mSalesMan but is added to mTables after it, so its
            // position inside the page comes from the Add calls at the end of this section.
            // Declaration order does not decide it.
            MenuGroup mServices = new MenuGroup("ServicesGroup", Utils.Localization.Language.Translate(30018));

            #region Configuração

            // The split Items button is built when at least one of the three item-configuration
            // modules is active. Each sub-button below repeats its own module check, so the split
            // list never ends up empty. Example: with only the batches module active, the
            // condition is true and the split list gets exactly one entry, "Batches". With none
            // active, the else branch adds a plain Items button instead.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Attributes) || Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Batches) || Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_SerialNumber))
            {
                // HaveMainButton gives the split button a clickable main part. That part carries
                // the same target a plain Items button would use: EntityListViewModel wrapped
                // around ItemViewModel. CommandID, the parameter's CommandId and the command name
                // registered with CommandBroker just below are all the string "Items". Renaming
                // one without the others separates the button from its command.
                SplitMenuButton mConfig = new SplitMenuButton("Items", Utils.Localization.Language.Translate(30010))
                {
                    HaveMainButton = true,
                    CommandID = "Items",
                    Icon = Resources.ResourceManager.GetImage("32x32/shipment.png"),
                    SmallIcon = Resources.ResourceManager.GetImage("16x16/shipment.png"),
                    CommandParameter = new CommandParameter(typeof(EntityListViewModel), typeof(ItemViewModel))
                    {
                        CommandId = "Items"
                    },
                    ShowEditViewDirectly = true
                };
                // Registers a DelegateCommand named "Items" that routes the parameter to ShowView
                // and asks CanExecute whether it may run. This registration only happens on the
                // split-button branch; the fallback plain button in the else branch registers
                // nothing here.
                CommandBroker.Register(new DelegateCommand<CommandParameter>("Items", ShowView, CanExecute));


                // Each sub-button opens an entity list for its own view model and reuses the same
                // 32x32 image for both icon arguments. This differs from most buttons in this
                // method, which pass a 16x16 small icon and a 32x32 large icon.
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Attributes))
                    mConfig.Items.Add(CreateMenuButton("ItemAttribude", Utils.Localization.Language.Translate(39651), new CommandParameter(typeof(EntityListViewModel), typeof(RalnoRa.ViewModel.ItemAttributeViewModel)), "32x32/item_attributes.png", "32x32/item_attributes.png", ShowView, null, true));
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Batches))
                    mConfig.Items.Add(CreateMenuButton("Batches", Utils.Localization.Language.Translate(39630), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.BatchTypeViewModel)), "32x32/item_batches.png", "32x32/item_batches.png", ShowView, null, true));
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_SerialNumber))
                    mConfig.Items.Add(CreateMenuButton("SerialNumberTypes", Utils.Localization.Language.Translate(39652), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.SerialNumberTypeViewModel)), "32x32/item_serialnumber.png", "32x32/item_serialnumber.png", ShowView, null, true));


                // The split button is added to mServices only after its sub-items exist, so it is
                // complete when it joins the group. It is the first entry in mServices because
                // nothing was added to that group before it.
                mServices.Items.Add(mConfig);
            }
            else
            {
                // The fallback keeps the same key "Items", caption and
                // EntityListViewModel/ItemViewModel target as the split version, so either branch
                // leaves one Items entry at the top of mServices. Here the usual 16x16 and 32x32
                // icon pair is passed.
                mServices.Items.Add(CreateMenuButton("Items", Utils.Localization.Language.Translate(30010), new CommandParameter(typeof(EntityListViewModel), typeof(ItemViewModel)), "16x16/shipment.png", "32x32/shipment.png", ShowView, null, true));
            }


            #endregion

            // Price tables are listed only when their module is active. When it is, they follow
            // the Items entry directly.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_ItemsPriceTables))
                mServices.Items.Add(CreateMenuButton("ItemsPriceTables", Utils.Localization.Language.Translate(40327), new CommandParameter(typeof(EntityListViewModel), typeof(RalnoRa.ViewModel.ItemPriceTableViewModel)), "16x16/price_table.png", "32x32/price_table.png", ShowView, null, true));

            // Families is one of the few entries here whose CommandParameter names a single
            // view-model type (FamiliesViewModel) instead of wrapping one in EntityListViewModel.
            // It also passes false as the final argument where the neighbouring buttons pass true.
            mServices.Items.Add(CreateMenuButton("Families", Utils.Localization.Language.Translate(30011), new CommandParameter(typeof(FamiliesViewModel)), "16x16/item_group.png", "32x32/item_group.png", ShowView, null, false));
            // This covenants entry is always present in mServices. The same target appears again
            // under the key "CovenantsAgreementFromSat" in the service-order page, and the two
            // keys differ so both can exist at once.
            mServices.Items.Add(CreateMenuButton("CovenantsAgreement", Utils.Localization.Language.Translate(32668), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.CovenantsAgreementGenericViewModel)), "16x16/invoice-calendar.png", "32x32/invoice-calendar.png", ShowView, null, true));
            // Campaigns is added unconditionally. The loyalty-points entry that may follow depends
            // on a separate module check.
            mServices.Items.Add(CreateMenuButton("Campaigns", Utils.Localization.Language.Translate(30012), new CommandParameter(typeof(EntityListViewModel), typeof(CampaignsViewModel)), "16x16/Campaigns.png", "32x32/Campaigns.png", ShowView, null, true));
            // Points sits between Campaigns and the advanced-discount entry only when the loyalty
            // module is active. Without that module, AdvancedDiscount directly follows Campaigns.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Loyalty))
                mServices.Items.Add(CreateMenuButton("Points", Utils.Localization.Language.Translate(36988), new CommandParameter(typeof(EntityListViewModel), typeof(PointsViewModel)), "16x16/card2-customer.png", "32x32/card2-customer.png", ShowView, null, true));
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_AdvancedDiscounts))
                mServices.Items.Add(CreateMenuButton("AdvancedDiscount", Utils.Localization.Language.Translate(39646), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.AdvancedDiscountViewModel)), "16x16/advanced_discounts.png", "32x32/advanced_discounts.png", ShowView, null, true));
            // Warehouses is listed only with the stocks module active. ItemUnits below it is added
            // regardless, so it is always the last entry in mServices.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Stocks))
                mServices.Items.Add(CreateMenuButton("Warehouses", Utils.Localization.Language.Translate(31874), new CommandParameter(typeof(EntityListViewModel), typeof(XConfigWarehousesViewModel)), "16x16/warehouse.png", "32x32/warehouse.png", ShowView, null, true));
            #region ItemUnits
            mServices.Items.Add(CreateMenuButton("ItemUnits", Utils.Localization.Language.Translate(36675), new CommandParameter(typeof(EntityListViewModel), typeof(ItemUnitsViewModel)), "16x16/item_units.png", "32x32/item_units.png", ShowView, null, true));
            #endregion

            // Despite its variable name, this group's key is "EntitiesGroup". Code that looks the
            // group up by key has to use that string.
            MenuGroup mSalesMan = new MenuGroup("EntitiesGroup", Utils.Localization.Language.Translate(30017));

            // The Customers split button mirrors the Items one but is built unconditionally. Its
            // main part opens EntityListViewModel over CustomerViewModel, and its three command
            // strings are all "Customers". The trailing comma after ShowEditViewDirectly is legal
            // in a C# object initializer.
            SplitMenuButton mEntities = new SplitMenuButton("Customers", Utils.Localization.Language.Translate(32665))
            {
                HaveMainButton = true,
                CommandID = "Customers",
                Icon = Resources.ResourceManager.GetImage("32x32/customer.png"),
                SmallIcon = Resources.ResourceManager.GetImage("16x16/customer.png"),
                CommandParameter = new CommandParameter(typeof(EntityListViewModel), typeof(CustomerViewModel))
                {
                    CommandId = "Customers"
                },
                ShowEditViewDirectly = true,
            };

            // Registers the "Customers" command with ShowView and CanExecute, matching the
            // CommandID and CommandId set just above. Because this runs on every call, any
            // repeated registration under the same name is left to CommandBroker to handle.
            CommandBroker.Register(new DelegateCommand<CommandParameter>("Customers", ShowView, CanExecute));

            // Contacts and addresses become the drop-down entries of the Customers split button,
            // in this order. They are not entries of mSalesMan itself.
            mEntities.Items.Add(CreateMenuButton("EntityContacts", Utils.Localization.Language.Translate(38040), new CommandParameter(typeof(EntityListViewModel), typeof(EntityContactsViewModel)), "16x16/contact_book.png", "32x32/contact_book.png", ShowView, null, true));
            mEntities.Items.Add(CreateMenuButton("EntityAddresses", Utils.Localization.Language.Translate(32281), new CommandParameter(typeof(EntityListViewModel), typeof(EntityAddressViewModel)), "16x16/address_book.png", "32x32/address_book.png", ShowView, null, true));

            #region Entidades

            // The split button goes in first, so Customers leads the entities group. The New
            // Customer and New Supplier buttons follow it.
            mSalesMan.Items.Add(mEntities);

            // New Customer and New Supplier both target CustomerViewModel through
            // ShowUncachedView. The only thing separating them is ExtraData: 0 here and 1 for the
            // supplier. Neither passes a large icon; the fifth argument is null.
            mSalesMan.Items.Add(CreateMenuButton("NewCustomer", Utils.Localization.Language.Translate(30152), new CommandParameter(typeof(CustomerViewModel)) { ExtraData = 0 }, "16x16/man_2-new.png", null, ShowUncachedView, null, false));

            // ExtraData = 1 is the value that turns the same CustomerViewModel into the supplier
            // variant. Swapping the two values swaps what the buttons open while their captions
            // stay put.
            mSalesMan.Items.Add(CreateMenuButton("NewSupplier", Utils.Localization.Language.Translate(30153), new CommandParameter(typeof(CustomerViewModel)) { ExtraData = 1 }, "16x16/vendor_man-new.png", null, ShowUncachedView, null, false));

            // Entity types and entity groups are plain list screens. They are added after the two
            // creation buttons.
            mSalesMan.Items.Add(CreateMenuButton("EntityTypes", Utils.Localization.Language.Translate(32666), new CommandParameter(typeof(EntityListViewModel), typeof(EntityTypesViewModel)), "16x16/entityType.png", "32x32/entityType.png", ShowView, null, true));
            mSalesMan.Items.Add(CreateMenuButton("EntityGroups", Utils.Localization.Language.Translate(36692), new CommandParameter(typeof(EntityListViewModel), typeof(EntityGroupsViewModel)), "16x16/entityGroup.png", "32x32/entityGroup.png", ShowView, null, true));

            // The user and user-group lists live in this entities group rather than in a system
            // page.
            mSalesMan.Items.Add(CreateMenuButton("Users", Utils.Localization.Language.Translate(30008), new CommandParameter(typeof(EntityListViewModel), typeof(UserViewModel)), "16x16/employee.png", "32x32/employee.png", ShowView, null, true));
            mSalesMan.Items.Add(CreateMenuButton("UserGroups", Utils.Localization.Language.Translate(30009), new CommandParameter(typeof(EntityListViewModel), typeof(UserGroupViewModel)), "16x16/user_group.png", "32x32/user_group.png", ShowView, null, true));
            // Sales zones are added last in the group, and only when their module is active.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_SalesZone))
                mSalesMan.Items.Add(CreateMenuButton("SalesZone", Utils.Localization.Language.Translate(32667), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.SalesZoneViewModel)), "16x16/globe.png", "32x32/globe.png", ShowView, null, true));

            #endregion

            #region Pagamentos

            // Payments is built unconditionally with three list screens (currencies, payment types
            // and payment modes), in that order.
            MenuGroup mPayments = new MenuGroup("PaymentsGroup", Utils.Localization.Language.Translate(30019));

            mPayments.Items.Add(CreateMenuButton("Currency", Utils.Localization.Language.Translate(30013), new CommandParameter(typeof(EntityListViewModel), typeof(CurrencyViewModel)), "16x16/money.png", "32x32/money.png", ShowView, null, true));
            mPayments.Items.Add(CreateMenuButton("PaymentType", Utils.Localization.Language.Translate(30014), new CommandParameter(typeof(EntityListViewModel), typeof(PaymentTypeViewModel)), "16x16/check-banknote.png", "32x32/check-banknote.png", ShowView, null, true));
            mPayments.Items.Add(CreateMenuButton("Payment", Utils.Localization.Language.Translate(30015), new CommandParameter(typeof(EntityListViewModel), typeof(PaymentModeViewModel)), "16x16/calendar_payment.png", "32x32/calendar_payment.png", ShowView, null, true));
            #endregion

            #region Moradas de Carga/Descarga

            // The load/unload address group holds a single list button. The same
            // LoadUnloadAddressViewModel target appears again in the CRM configuration group under
            // a different key and icon.
            MenuGroup mAddresses = new MenuGroup("LoadAdressesGroup", Utils.Localization.Language.Translate(30020));

            mAddresses.Items.Add(CreateMenuButton("LoadAddress", Utils.Localization.Language.Translate(30016), new CommandParameter(typeof(EntityListViewModel), typeof(LoadUnloadAddressViewModel)), "16x16/address_book.png", "32x32/address_book.png", ShowView, null, true));
            #endregion

            // This fixes the order inside the tables page: entities, services, payments,
            // addresses. The optional extra tables group and the debug group come after these
            // four.
            mTables.Items.Add(mSalesMan);
            mTables.Items.Add(mServices);

            mTables.Items.Add(mPayments);
            mTables.Items.Add(mAddresses);

            #region XDFree Tables
            // The extra tables group is built when its module is active, or when
            // GlobalXConfigBE.OtherConfigurations.BusinessArea equals 1. Either condition alone is
            // enough.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_XDFree) || Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea == 1)
            {
                // BuildXDFreeTables is expected to leave its result in _xdfree. The field is read
                // straight after the call and added only when it is not null, so a build that
                // produces nothing simply leaves the group out.
                BuildXDFreeTables();
                if (_xdfree != null)
                    mTables.Items.Add(_xdfree);
            }
            #endregion

            #region Debugger
            // The debug group exists only if a debugger is attached at the moment the menu is
            // built. Attaching one later does not add it, and detaching does not remove it.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // The key and caption are both the literal "debug", so the caption is not
                // translated the way other captions are.
                MenuGroup mDebug = new MenuGroup("debug", "debug");

                #region B2BConsole Window
                // This debug-only B2BConsole button opens B2BConsoleViewModel through ShowView. A
                // button with the same key and target is also added to the utilities group when
                // Business.ZENSALIAManager.IsActiveModule is true.
                mDebug.Items.Add(CreateMenuButton("B2BConsole", Utils.Localization.Language.Translate(46630), new CommandParameter(typeof(B2BConsoleViewModel)),
                    "smartconnect/ZENSALIA_48x48.png", "smartconnect/ZENSALIA_48x48.png", ShowView));
                #endregion

                #region Smart Connect Window
                // Opens SmartConnectionsViewModel with a literal, untranslated caption. The system
                // page adds a translated button under the same key when the auto-answer module is
                // active.
                mDebug.Items.Add(CreateMenuButton("SmartConnections", "Smart Connect", new CommandParameter(typeof(RalnoRa.ViewModel.SmartConnectionsViewModel)),
                    "16x16/cloud_server.png", "32x32/cloud_server.png", ShowView));
                #endregion

                #region Test Window
                // Test passes empty strings for both icons and opens TestViewModel through
                // ShowView.
                mDebug.Items.Add(CreateMenuButton("Test", "Test", new CommandParameter(typeof(TestViewModel)),
                    "", "", ShowView));
                #endregion

                #region Notify Window
                // Notify has no view to open. Its CommandParameter is built from an empty string,
                // and its inline handler ignores the parameter entirely.
                mDebug.Items.Add(CreateMenuButton("Notify", "Notify", new CommandParameter(""),
                    "", "", a =>
                    {
                        // The message is built by concatenating three fixed string literals at
                        // compile time. Nothing in it depends on data.
                        var message = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Donec adipiscing nulla quis libero egestas lobortis." +
                            "Duis blandit imperdiet ornare. Nulla ac arcu ut purus placerat congue." +
                            "Integer pretium fermentum gravida.";
                        // MessageDispatcher.Notify receives a fixed literal title and the message
                        // above. Each click sends the same notification again.
                        MessageDispatcher.Notify("Titulo", message );                        
                    })
                    );
                #endregion

                #region Clean Memory
                // The button routes straight to CallGarbageCollector with an empty-string
                // parameter.
                mDebug.Items.Add(CreateMenuButton("GarbageCollector", "Clean", new CommandParameter(""),
                   "", "", CallGarbageCollector));
                #endregion

                // The three cloud buttons are nested inside the debug block, so they need both an
                // attached debugger and Utils.GlobalVars.IsXDCloudActive to be true.
                if (Utils.GlobalVars.IsXDCloudActive)
                {
                    mDebug.Items.Add(CreateMenuButton("CloudListener", "CloudListener", new CommandParameter(""),
                        "", "", a =>
                        {
                            // Each click calls RegisterEntitiesListener on the CloudSyncService
                            // singleton. No check for an existing registration is made here.
                            CloudSync.CloudSyncService.Instance.RegisterEntitiesListener();                            
                        })
                        );

                    mDebug.Items.Add(CreateMenuButton("CloudAccSync", "CloudAccSync", new CommandParameter(""),
                        "", "", a =>
                        {
                            // Skips the call while IsSynchronizingAccumulatedTotals reports a run
                            // in progress, so repeated clicks during a sync do not start another
                            // from this button.
                            if (!CloudSync.CloudSyncService.Instance.IsSynchronizingAccumulatedTotals)
                            {
                                CloudSync.CloudSyncService.Instance.SynchronizeAccumulatedTotals();
                            }
                        })
                        );

                    mDebug.Items.Add(CreateMenuButton("CloudSync", "CloudSync", new CommandParameter(""),
                        "", "", a =>
                        {
                            // Same pattern for entities: SynchronizeEntities runs only when
                            // IsSynchronizingEntities is false at the moment of the click.
                            if(!CloudSync.CloudSyncService.Instance.IsSynchronizingEntities)
                            {
                                CloudSync.CloudSyncService.Instance.SynchronizeEntities();
                            }                                                        
                        })
                        );
                }

                // The debug group is the last item in the tables page, after the optional extra
                // tables group.
                mTables.Items.Add(mDebug);
            }
            #endregion

            // mTables joins _menu only now, with every sub-group already attached, as the page
            // right after favorites.
            _menu.Items.Add(mTables);

            #endregion

            #region Listagens
            // The Listings page is appended without items of its own and without being stored in a
            // local variable. BuildListingsMenu is then called only when the current user's
            // ShowEntityViewDirectly preference is true.
            _menu.Items.Add(new MenuGroup("Listings", Utils.Localization.Language.Translate(38748)));

            if (Framework.SystemSettings.CurrentUser.Preferences.ShowEntityViewDirectly)
            {
                BuildListingsMenu();
            }
            #endregion

            #region >>> Services and Contracts <<<
            // The service-order page needs two things: the program must not be FastDemo, and the
            // program line must be XDGC. If either check fails, _SATMenugroup is not assigned by
            // this method and no page is added here.
            if (Utils.SolroMex.XDProgram != License.XDProg.FastDemo && Utils.SolroMex.XDProgramLine == License.XDProgLine.XDGC)
            {
                // The page is kept in _SATMenugroup so it stays reachable after this method
                // returns. Its caption is the literal "S.A.T." rather than a translated string.
                _SATMenugroup = new MenuGroup("ServiceOrderTab", "S.A.T.");

                MenuGroup mOrders = new MenuGroup("ServiceOrderGroup", Utils.Localization.Language.Translate(38749));
                
                #region Pedidos
                // ServiceOrder and Intervention open their own view models directly. The other
                // entries in this group are entity lists wrapped in EntityListViewModel.
                mOrders.Items.Add(CreateMenuButton("ServiceOrder", Utils.Localization.Language.Translate(38749), new CommandParameter(typeof(ViewModel.ServiceOrderViewModel)),
                        "16x16/serviceOrder.png", "32x32/serviceOrder.png", ShowView));

                mOrders.Items.Add(CreateMenuButton("ServiceOrderState", Utils.Localization.Language.Translate(38750), new CommandParameter(typeof(ViewModel.EntityListViewModel), typeof(ViewModel.ServiceOrderStateViewModel)),
                        "16x16/status.png", "32x32/status.png", ShowView));

                mOrders.Items.Add(CreateMenuButton("ServiceOrderPriority", Utils.Localization.Language.Translate(38751), new CommandParameter(typeof(ViewModel.EntityListViewModel), typeof(ViewModel.ServiceOrderPriorityViewModel)),
                        "16x16/document_flat-bookmark.png", "32x32/document_flat-bookmark.png", ShowView));

                mOrders.Items.Add(CreateMenuButton("ServiceOrderAssistanceType", Utils.Localization.Language.Translate(38752), new CommandParameter(typeof(ViewModel.EntityListViewModel), typeof(ViewModel.ServiceOrderAssistanceTypeViewModel)),
                        "16x16/tools.png", "32x32/tools.png", ShowView));

                // RMA uses the literal caption "RMA" and opens EntityListViewModel over
                // RMAViewModel.
                mOrders.Items.Add(CreateMenuButton("RMA", "RMA", new CommandParameter(typeof(ViewModel.EntityListViewModel), typeof(ViewModel.RMAViewModel)),
                        "16x16/StockUpdate.png", "32x32/StockUpdate.png", ShowView));

                mOrders.Items.Add(CreateMenuButton("Intervention", Utils.Localization.Language.Translate(38763), new CommandParameter(typeof(ViewModel.InterventionMainViewModel)),
                    "16x16/invoice.png", "32x32/invoice.png", ShowView));
                #endregion

                #region Equipamentos
                MenuGroup mEquipment = new MenuGroup("EquipmentGroup", Utils.Localization.Language.Translate(38753));

                // The Equipment split button follows the same three-matching-strings pattern as
                // Items and Customers. Unlike those two, it sets no ShowEditViewDirectly flag.
                SplitMenuButton mEquipmentButton = new SplitMenuButton("Equipment", Utils.Localization.Language.Translate(38753))
                {
                    HaveMainButton = true,
                    CommandID = "Equipment",
                    Icon = Resources.ResourceManager.GetImage("32x32/computer.png"),
                    SmallIcon = Resources.ResourceManager.GetImage("16x16/computer.png"),
                    CommandParameter = new CommandParameter(typeof(EntityListViewModel), typeof(EquipmentViewModel))
                    {
                        CommandId = "Equipment"
                    }
                };

                // This registration passes only ShowView, with no CanExecute delegate, unlike the
                // Items and Customers registrations.
                CommandBroker.Register(new DelegateCommand<CommandParameter>("Equipment", ShowView));

                // Equipment types, brands and models all reuse the service-order icon pair. They
                // differ only in key, caption and target view model.
                mEquipmentButton.Items.Add(CreateMenuButton("EquipmentType", Utils.Localization.Language.Translate(38754), new CommandParameter(typeof(EntityListViewModel), typeof(EquipmentTypeViewModel))
                    , "16x16/serviceOrder.png", "32x32/serviceOrder.png", ShowView));

                mEquipmentButton.Items.Add(CreateMenuButton("EquipmentBrand", Utils.Localization.Language.Translate(38755), new CommandParameter(typeof(EntityListViewModel), typeof(EquipmentBrandViewModel))
                    , "16x16/serviceOrder.png", "32x32/serviceOrder.png", ShowView));

                mEquipmentButton.Items.Add(CreateMenuButton("EquipmentModel", Utils.Localization.Language.Translate(38756), new CommandParameter(typeof(EntityListViewModel), typeof(EquipmentModelViewModel))
                    , "16x16/serviceOrder.png", "32x32/serviceOrder.png", ShowView));

                // This entry uses the overload that takes a plain string
                // ("ServiceOrderAccessories") instead of a CommandParameter, and
                // OpenAccessoriesView receives that string.
                mEquipmentButton.Items.Add(CreateMenuButton("ServiceOrderAccessories", Utils.Localization.Language.Translate(38757), "ServiceOrderAccessories", "16x16/serviceOrder.png",
                    "32x32/serviceOrder.png", OpenAccessoriesView));

                // The split button is added before the tasks button, so it leads the equipment
                // group.
                mEquipment.Items.Add(mEquipmentButton);
                #endregion

                // Service-order tasks sit in the equipment group beside the split button, not
                // inside its drop-down.
                mEquipment.Items.Add(CreateMenuButton("ServiceOrderTasks", Utils.Localization.Language.Translate(38758), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.ServiceOrderTasksViewModel)),
                        "16x16/task.png", "32x32/task.png", ShowView));

                #region Contratos
                MenuGroup mContracts = new MenuGroup("SatContractsGroup", Utils.Localization.Language.Translate(38759));

                // The contracts split button's main part opens EntityListViewModel over
                // EntityContractViewModel, and "ContractSplit" is used as the key, CommandID,
                // CommandId and registered command name.
                SplitMenuButton mContractSplit = new SplitMenuButton("ContractSplit", Utils.Localization.Language.Translate(38759))
                {
                    HaveMainButton = true,
                    CommandID = "ContractSplit",
                    Icon = Resources.ResourceManager.GetImage("32x32/contract.png"),
                    SmallIcon = Resources.ResourceManager.GetImage("16x16/contract.png"),
                    CommandParameter = new CommandParameter(typeof(EntityListViewModel), typeof(RalnoRa.ViewModel.EntityContractViewModel))
                    {
                        CommandId = "ContractSplit"
                    }
                };

                // The registration passes only ShowView, matching the Equipment one.
                CommandBroker.Register(new DelegateCommand<CommandParameter>("ContractSplit", ShowView));

                // The first drop-down entry targets the same list as the split button's main part,
                // under the key "Contract".
                mContractSplit.Items.Add(CreateMenuButton("Contract", Utils.Localization.Language.Translate(38759), new CommandParameter(typeof(EntityListViewModel), typeof(RalnoRa.ViewModel.EntityContractViewModel)), "16x16/contract.png", "32x32/contract.png", ShowView));

                mContractSplit.Items.Add(CreateMenuButton("ContractGroup", Utils.Localization.Language.Translate(38760), new CommandParameter(typeof(EntityListViewModel), typeof(RalnoRa.ViewModel.EntityContractGroupViewModel))
                    , "16x16/contract.png", "32x32/contract.png", ShowView));

                mContractSplit.Items.Add(CreateMenuButton("ContractType", Utils.Localization.Language.Translate(38761), new CommandParameter(typeof(EntityListViewModel), typeof(RalnoRa.ViewModel.EntityContractTypeViewModel))
                    , "16x16/contract.png", "32x32/contract.png", ShowView));

                mContracts.Items.Add(mContractSplit);
                // This second covenants button uses the key "CovenantsAgreementFromSat" so it does
                // not share a key with the one in the services group. Its target is the same.
                mContracts.Items.Add(CreateMenuButton("CovenantsAgreementFromSat", Utils.Localization.Language.Translate(32668), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.CovenantsAgreementGenericViewModel)), "16x16/invoice-calendar.png", "32x32/invoice-calendar.png", ShowView));
                // ContractGenerate is built with the same EntityListViewModel and
                // EntityContractViewModel pair as the Contract entry. Only its key, caption and
                // icons differ.
                mContracts.Items.Add(CreateMenuButton("ContractGenerate", Utils.Localization.Language.Translate(38762), new CommandParameter(typeof(EntityListViewModel), typeof(RalnoRa.ViewModel.EntityContractViewModel)),
                        "16x16/contract-execute.png", "32x32/contract-execute.png", ShowView));
                #endregion

                #region Relatorios
                MenuGroup mOrdersReports = new MenuGroup("ServiceOrderReports", Utils.Localization.Language.Translate(46678));

                // CreateSplitMenuButton is called with four arguments and no action, so this split
                // button has no handler of its own passed here. Its drop-down holds the four
                // report buttons below.
                SplitMenuButton mOrdersReportsButton = CreateSplitMenuButton("SATReportsSplit", Utils.Localization.Language.Translate(30004), "16x16/report_open.png", "32x32/report_open.png");
                // Each report button wraps ShowReportView in a lambda. Passing the method group
                // directly, as other buttons do, hands the same CommandParameter to the same
                // method.
                mOrdersReportsButton.Items.Add(CreateMenuButton("ServiceOrderReport", Utils.Localization.Language.Translate(37411), new CommandParameter(typeof(GC.Reports.ServiceOrdersReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                mOrdersReportsButton.Items.Add(CreateMenuButton("InterventionReport", Utils.Localization.Language.Translate(38763), new CommandParameter(typeof(GC.Reports.InterventionReport)),
                      "16x16/report_open.png", "32x32/report_open.png",
                      a => { ShowReportView(a); }));
                mOrdersReportsButton.Items.Add(CreateMenuButton("EquipmentsReport", Utils.Localization.Language.Translate(38764), new CommandParameter(typeof(GC.Reports.EquipmentsReport)),
                      "16x16/report_open.png", "32x32/report_open.png",
                      a => { ShowReportView(a); }));
                mOrdersReportsButton.Items.Add(CreateMenuButton("EntityContractsReport", Utils.Localization.Language.Translate(38759), new CommandParameter(typeof(GC.Reports.EntityContractsReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

                // The scheduler-style intervention report is listed only when a debugger is
                // attached, and it goes through ShowSchedulerReportView rather than
                // ShowReportView.
                if (System.Diagnostics.Debugger.IsAttached)
                    mOrdersReportsButton.Items.Add(CreateMenuButton("InterventionSchedulerReport", Utils.Localization.Language.Translate(38934), new CommandParameter(typeof(GC.Reports.Reports.InterventionSchedulerReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowSchedulerReportView(a); }));

                // The reports split button is the only item in mOrdersReports.
                mOrdersReports.Items.Add(mOrdersReportsButton);
                #endregion

                #region CRM
                // This CRM group inside the service-order page opens the same CrmViewModel as the
                // CRM page's "CrmI" button. It uses the key "CrmSAT", and it does not depend on
                // the CRM module check.
                MenuGroup mCrm = new MenuGroup("Crm", Utils.Localization.Language.Translate(30024));

                mCrm.Items.Add(CreateMenuButton("CrmSAT", Utils.Localization.Language.Translate(30072), new CommandParameter(typeof(ViewModel.CrmViewModel)),
                  "16x16/invoice.png", "32x32/invoice.png", ShowView));
                #endregion

                #region FastDemo
                // The FastDemo button passes the string "fastDemo" to ShowFastDemo and uses a
                // literal caption that includes a trademark symbol.
                MenuGroup mFastDemo = new MenuGroup("FastDemoGroup", "Fast Demo");

                mFastDemo.Items.Add(CreateMenuButton("FastDemo", "FastDemo™", "fastDemo",
                    "16x16/gear.png", "32x32/gear.png",
                    ShowFastDemo));
                #endregion

                #region SOLRENIA
                // The key and caption are both the same literal string. The three buttons below
                // all share the ShowSOLRENIA handler.
                MenuGroup mSOLRENIA = new MenuGroup("SOLRENIA", "SOLRENIA");

                // ExtraData is the only thing ShowSOLRENIA gets to tell these three screens apart. The
                // menu order (3, 1, 2) does not follow the numeric values, so reordering the
                // buttons must not change their values.
                mSOLRENIA.Items.Add(CreateMenuButton("SOLRENIAEntry", Utils.Localization.Language.Translate(38765), new CommandParameter("SOLRENIAEntry") { ExtraData = 3 },
                    "16x16/screen.png", "32x32/screen.png", ShowSOLRENIA));

                mSOLRENIA.Items.Add(CreateMenuButton("SOLRENIATech", Utils.Localization.Language.Translate(38766), new CommandParameter("SOLRENIATech") { ExtraData = 1 },
                    "16x16/computer-worker.png", "32x32/computer-worker.png", ShowSOLRENIA));

                mSOLRENIA.Items.Add(CreateMenuButton("SOLRENIAMan", Utils.Localization.Language.Translate(38767), new CommandParameter("SOLRENIAMan") { ExtraData = 2 },
                    "16x16/computer-vendor.png", "32x32/computer-vendor.png", ShowSOLRENIA));
                #endregion

                #region Configuração SAT
                // The configuration group holds one button that opens
                // ServiceOrderConfigurationViewModel.
                MenuGroup mSatConf = new MenuGroup("SatConfigGroup", Utils.Localization.Language.Translate(38768));

                mSatConf.Items.Add(CreateMenuButton("SatConfig", Utils.Localization.Language.Translate(38770), new CommandParameter(typeof(ViewModel.ServiceOrderConfigurationViewModel)),
                  "16x16/gear.png", "32x32/gear.png", ShowView));
                #endregion

                // The service-order page's group order is: orders, equipment, contracts, reports,
                // CRM, FastDemo, the three-screen group and configuration. Reordering these Add
                // calls rearranges the page.
                _SATMenugroup.Items.Add(mOrders);
                _SATMenugroup.Items.Add(mEquipment);
                _SATMenugroup.Items.Add(mContracts);
                _SATMenugroup.Items.Add(mOrdersReports);
                _SATMenugroup.Items.Add(mCrm);
                _SATMenugroup.Items.Add(mFastDemo);
                _SATMenugroup.Items.Add(mSOLRENIA);
                _SATMenugroup.Items.Add(mSatConf);

                // The page joins _menu after Listings and before the document pages.
                _menu.Items.Add(_SATMenugroup);
            }
            #endregion

            #region >>> Documents <<<

            // The sales documents page needs the sales documents module and a false HideSalesMenu
            // setting. Either one alone keeps the page out.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_SalesDocuments) && !Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.HideSalesMenu)
            {
                MenuGroup mDocuments = new MenuGroup("DocumentsMenu", Utils.Localization.Language.Translate(30003));

                #region > Sales Documents
                // BuildSalesDocumentsMenu must run before _saleDocumentsGroup is read on the next
                // line. The local copy is added to the page later without a null check.
                BuildSalesDocumentsMenu();
                MenuGroup mSalesDocumentsGroup = _saleDocumentsGroup;
                #endregion

                #region > Account Documents
                // Account documents for sales start with the receipt button. Its ExtraData "RE" is
                // what separates it from the supplier receipt button, which uses "PF" with the
                // same ReceiptDocumentViewModel.
                MenuGroup mAccountDocumentsGroup = new MenuGroup("AccountDocuments", Utils.Localization.Language.Translate(30023));
                mAccountDocumentsGroup.Items.Add(CreateMenuButton("ReceiptDocument", Utils.Localization.Language.Translate(30026), new CommandParameter(typeof(ReceiptDocumentViewModel)) { ExtraData = "RE" }, "16x16/RE.png", "32x32/RE.png", ShowView));
                // The points-discount entry needs the loyalty module and opens through
                // ShowPointsDiscountView rather than ShowView.
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Loyalty))
                    mAccountDocumentsGroup.Items.Add(CreateMenuButton("PointsDiscount", Utils.Localization.Language.Translate(36987), new CommandParameter(typeof(PointsDiscountViewModel)), "16x16/DCP.png", "32x32/DCP.png", ShowPointsDiscountView));
                // ExtraData = 0 marks the sales side of ManualCheckingAccountViewModel. The
                // purchases page adds the same view model with ExtraData = 1.
                mAccountDocumentsGroup.Items.Add(CreateMenuButton("ManualCheckingAccountSales", Utils.Localization.Language.Translate(37795), new CommandParameter(typeof(ManualCheckingAccountViewModel)) { ExtraData = 0 }, "16x16/account_book-add.png", "32x32/account_book-add.png", ShowManualCheckingAccountView));

                // Bank receipt and bank remittance are added only for client country codes 34 and
                // 351. The purchases page offers its bank receipt for 34 only.
                if (Utils.SolroMex.ClientCountryCode == 34 || Utils.SolroMex.ClientCountryCode == 351)
                {
                    // BankReceiptViewModel is told which side it serves through ExtraData, set to
                    // EDocumentType.SalesDocument here and to PurchasesDocument on the purchases
                    // page.
                    mAccountDocumentsGroup.Items.Add(CreateMenuButton("BankReceipt", Utils.Localization.Language.Translate(33772), new CommandParameter(typeof(BankReceiptViewModel)) { ExtraData = (EDocumentType.SalesDocument) }, "16x16/RE.png", "32x32/RE.png", ShowView));

                    mAccountDocumentsGroup.Items.Add(CreateMenuButton("BankRemittance", Utils.Localization.Language.Translate(36752), new CommandParameter(typeof(BankRemittanceViewModel)), "16x16/RE.png", "32x32/RE.png", ShowView));
                }

                // This if has no braces, so it governs only the single Add call that follows.
                // Matching accounts is listed while IsActiveProtectionExpired is false.
                if (!Utils.SolroMex.IsActiveProtectionExpired)
                mAccountDocumentsGroup.Items.Add(CreateMenuButton("MatchingAccountsSales", Utils.Localization.Language.Translate(38863), "matchingAccountsSales", "16x16/matching_accounts.png",
                    "32x32/matching_accounts.png", ShowMatchingAccounts));
                #endregion

                #region > Bulk Printing Sales
                // Bulk printing for sales holds the converter, the covenant debit screen and the
                // spreadsheet-based generation entry. The print entry is added only when its
                // module is active.
                MenuGroup mBulkPrintingSales = new MenuGroup("BulkPrintingSales", Utils.Localization.Language.Translate(30114));

                // DocsConverterViewModel is closed over Entities.SalesDocument here and over
                // Entities.PurchaseDocument on the purchases page. The generic argument alone
                // picks the document kind.
                mBulkPrintingSales.Items.Add(CreateMenuButton("SalesDocsConverter", Utils.Localization.Language.Translate(32673), new CommandParameter(typeof(DocsConverterViewModel<Entities.SalesDocument>)),
                                    "16x16/document_stack.png", "32x32/document_stack.png", ShowView));

                mBulkPrintingSales.Items.Add(CreateMenuButton("CovenantsAgreementDebit", Utils.Localization.Language.Translate(32674), new CommandParameter(typeof(CovenantsAgreementDebitViewModel)),
                  "16x16/invoice-to_customer.png", "32x32/invoice-to_customer.png", ShowView));

                // ExtraData here is an object array holding one EDocumentType, not a bare enum as
                // in the print buttons. The receiving view model works with this shape, so the
                // array wrapping must stay.
                mBulkPrintingSales.Items.Add(CreateMenuButton("BulkSalesDocumentGeneration", Utils.Localization.Language.Translate(40733), new CommandParameter(typeof(ExcelDocumentGenerationViewModel)) { ExtraData = new object[] { EDocumentType.SalesDocument } }, "16x16/excel_bulk_sales.png", "32x32/excel_bulk_sales.png", ShowView));

                // In this sales block bulk print depends on its module. The purchases block adds
                // its print button without that check.
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_BulkPrinting))
                    mBulkPrintingSales.Items.Add(CreateMenuButton("BulkPrintSales", Utils.Localization.Language.Translate(30115), new CommandParameter(typeof(BulkPrintViewModel)) { ExtraData = EDocumentType.SalesDocument }, "16x16/invoice-print.png", "32x32/invoice-print.png", ShowView));
                #endregion

                // The config-documents button opens the same EntityListViewModel and
                // XConfigDocumentsTypesViewModel pair used by "ConfigDocuments1",
                // "ConfigDocuments2" and "Documents". Each of those uses its own key.
                MenuGroup mOtherDocuments = new MenuGroup("OtherDocumentsGroup", Utils.Localization.Language.Translate(30029));
                mOtherDocuments.Items.Add(CreateMenuButton("ConfigDocuments", Utils.Localization.Language.Translate(30030), new CommandParameter(typeof(EntityListViewModel), typeof(XConfigDocumentsTypesViewModel)), "16x16/documents.png", "32x32/documents.png", ShowView));

                // The sales documents page order is: document types, account documents, bulk
                // printing, others.
                mDocuments.Items.Add(mSalesDocumentsGroup);
                mDocuments.Items.Add(mAccountDocumentsGroup);
                mDocuments.Items.Add(mBulkPrintingSales);
                mDocuments.Items.Add(mOtherDocuments);

                // The sales documents page joins _menu after the service-order page, when that
                // page exists.
                _menu.Items.Add(mDocuments);
            }
            #endregion

            #region >>> Supplier Documents <<<

            // The purchase documents page depends only on the purchases module. No hide setting is
            // checked, unlike the sales page.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_PurchasesDocuments))
            {
                // The local name mDocuments is reused in the sales, purchases and stocks blocks.
                // C# allows this because each declaration lives in its own sibling if-block.
                MenuGroup mDocuments = new MenuGroup("purchaseDocumentsPage", Utils.Localization.Language.Translate(32675));

                #region > Purchase Documents
                // BuildPurchaseDocumentsMenu must run before _purchaseDocumentsGroup is read.
                BuildPurchaseDocumentsMenu();
                MenuGroup mPurchaseDocumentsGroup = _purchaseDocumentsGroup;
                #endregion

                #region > Account Documents
                MenuGroup mAccountDocumentsGroup = new MenuGroup("supplierAccountDocuments", Utils.Localization.Language.Translate(30023));
                // ExtraData "PF" selects the supplier side of ReceiptDocumentViewModel, against
                // "RE" on the sales page.
                mAccountDocumentsGroup.Items.Add(CreateMenuButton("SupplierReceiptDocument", Utils.Localization.Language.Translate(40601), new CommandParameter(typeof(ReceiptDocumentViewModel)) { ExtraData = "PF" }, "16x16/PF.png", "32x32/PF.png", ShowView));

                // The supplier bank receipt is offered only for country code 34, with ExtraData
                // EDocumentType.PurchasesDocument.
                if (Utils.SolroMex.ClientCountryCode == 34)
                {
                    mAccountDocumentsGroup.Items.Add(CreateMenuButton("SupplierBankReceipt", Utils.Localization.Language.Translate(33772), new CommandParameter(typeof(BankReceiptViewModel)) { ExtraData = (EDocumentType.PurchasesDocument) }, "16x16/PF.png", "32x32/PF.png", ShowView));
                }

                // ExtraData = 1 selects the purchases side of the manual checking-account screen.
                mAccountDocumentsGroup.Items.Add(CreateMenuButton("ManualCheckingAccountPurchases", Utils.Localization.Language.Translate(37795), new CommandParameter(typeof(ManualCheckingAccountViewModel)) { ExtraData = 1 }, "16x16/account_book-add.png", "32x32/account_book-add.png", ShowManualCheckingAccountView));
                // Like the sales version, this one is listed only while IsActiveProtectionExpired
                // is false, and it passes the string "matchingAccountsSales" to
                // ShowMatchingAccounts.
                if (!Utils.SolroMex.IsActiveProtectionExpired)
                    mAccountDocumentsGroup.Items.Add(CreateMenuButton("MatchingAccountsPurchases", Utils.Localization.Language.Translate(38863), "matchingAccountsSales", "16x16/matching_accounts.png",
                        "32x32/matching_accounts.png", ShowMatchingAccounts));
                #endregion

                #region > Bulk Printing Purchases
                // The variable keeps the sales-style name, but this group's key is
                // "BulkPrintingPurchases", so it is a separate group from the sales one.
                MenuGroup mBulkPrintingSales = new MenuGroup("BulkPrintingPurchases", Utils.Localization.Language.Translate(30114));

                mBulkPrintingSales.Items.Add(CreateMenuButton("PurchaseDocsConverter", Utils.Localization.Language.Translate(32673), new CommandParameter(typeof(DocsConverterViewModel<Entities.PurchaseDocument>)),
                  "16x16/document_stack.png", "32x32/document_stack.png", ShowView));

                // Purchase bulk print is added without a module check and passes
                // EDocumentType.PurchasesDocument as ExtraData.
                mBulkPrintingSales.Items.Add(CreateMenuButton("BulkPrintPurchases", Utils.Localization.Language.Translate(30115), new CommandParameter(typeof(BulkPrintViewModel)) { ExtraData = EDocumentType.PurchasesDocument }, "16x16/invoice-print.png", "32x32/invoice-print.png", ShowView));

                // The generation button wraps EDocumentType.PurchasesDocument in a one-element
                // object array, the same shape as the sales version.
                mBulkPrintingSales.Items.Add(CreateMenuButton("BulkPurchaseDocumentGeneration", Utils.Localization.Language.Translate(40745), new CommandParameter(typeof(ExcelDocumentGenerationViewModel)) { ExtraData = new object[] { EDocumentType.PurchasesDocument } }, "16x16/excel_bulk_sales.png", "32x32/excel_bulk_sales.png", ShowView));
                // Bulk supplier payment is listed only while IsActiveProtectionExpired is false,
                // and it opens through ShowBulkPaymentView.
                if (!Utils.SolroMex.IsActiveProtectionExpired)
                    mBulkPrintingSales.Items.Add(CreateMenuButton("BulkPaymentSupplier", Utils.Localization.Language.Translate(40328), new CommandParameter(typeof(BulkPaymentViewModel)), "16x16/order_pay.png", "32x32/order_pay.png", ShowBulkPaymentView));

                #endregion

                // The keys end in "1" so they differ from the sales block's "OtherDocumentsGroup"
                // and "ConfigDocuments". The stocks block uses "2".
                MenuGroup mOtherDocuments = new MenuGroup("OtherDocumentsGroup1", Utils.Localization.Language.Translate(30029));
                mOtherDocuments.Items.Add(CreateMenuButton("ConfigDocuments1", Utils.Localization.Language.Translate(30030), new CommandParameter(typeof(EntityListViewModel), typeof(XConfigDocumentsTypesViewModel)), "16x16/documents.png", "32x32/documents.png", ShowView));

                mDocuments.Items.Add(mPurchaseDocumentsGroup);
                mDocuments.Items.Add(mAccountDocumentsGroup);
                mDocuments.Items.Add(mBulkPrintingSales);
                mDocuments.Items.Add(mOtherDocuments);

                // The purchase documents page follows the sales one in _menu.
                _menu.Items.Add(mDocuments);
            }


            #endregion

            #region >> Stock Documents <<<

            // The stock documents page depends on the stock documents module. The same check later
            // decides whether stock reports exist.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_StocksDocuments))
            {
                MenuGroup mDocuments = new MenuGroup("stockDocumentsPage", Utils.Localization.Language.Translate(32676));

                #region > Stock Documents
                // BuildStockDocumentsMenu must fill _stockDocumentsGroup before it is read on the
                // next line.
                BuildStockDocumentsMenu();
                MenuGroup mStockDocumentsGroup = _stockDocumentsGroup;
                #endregion

                #region > Bulk Printing Stocks
                MenuGroup mBulkPrintingSales = new MenuGroup("BulkPrintingStocks", Utils.Localization.Language.Translate(30114));

                // Stock bulk print passes EDocumentType.StocksDocument. The parentheses around the
                // enum value have no effect.
                mBulkPrintingSales.Items.Add(CreateMenuButton("BulkPrintStocks", Utils.Localization.Language.Translate(30115), new CommandParameter(typeof(BulkPrintViewModel)) { ExtraData = (EDocumentType.StocksDocument) }, "16x16/invoice-print.png", "32x32/invoice-print.png", ShowView));
                #endregion

                // This others group uses different captions from the sales and purchases versions
                // and also carries the stock recalculation action.
                MenuGroup mOtherDocuments = new MenuGroup("OtherDocumentsGroup2", Utils.Localization.Language.Translate(32256));
                mOtherDocuments.Items.Add(CreateMenuButton("ConfigDocuments2", Utils.Localization.Language.Translate(32257), new CommandParameter(typeof(EntityListViewModel), typeof(XConfigDocumentsTypesViewModel)), "16x16/documents.png", "32x32/documents.png", ShowView));
                // RecalculateStock uses the string overload: the string "RecalculateStock" is the
                // parameter, and the RecalculateStock method is the handler.
                mOtherDocuments.Items.Add(
                    CreateMenuButton("RecalculateStock",
                        Utils.Localization.Language.Translate(32677),
                        "RecalculateStock",
                        "16x16/StockUpdate.png",
                        "32x32/StockUpdate.png",
                        RecalculateStock));

                // The stock document types go in first. The production group, when present, is
                // placed before bulk printing and the others group.
                mDocuments.Items.Add(mStockDocumentsGroup);

                // Production orders appear only with the production module. Their group is
                // inserted between the stock documents group and bulk printing.
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Production))
                {
                    MenuGroup mProduction = new MenuGroup("Production", Utils.Localization.Language.Translate(20217));

                    mProduction.Items.Add(CreateMenuButton("ProductionOrder", Utils.Localization.Language.Translate(39776), new CommandParameter(typeof(RalnoRa.ViewModel.ProductionOrderViewModel)),
                        "16x16/production_order.png", "32x32/production_order.png", ShowView));

                    mDocuments.Items.Add(mProduction);
                }

                mDocuments.Items.Add(mBulkPrintingSales);
                mDocuments.Items.Add(mOtherDocuments);

                // The stock page follows the purchase page in _menu.
                _menu.Items.Add(mDocuments);
            }
            #endregion

            #region Treasury
            // The treasury page has no condition around it, so it is always added, right after the
            // document pages that exist.
            MenuGroup mFlowsPage = new MenuGroup("treasuryPage", Utils.Localization.Language.Translate(32678));

            #region Financial Administration
            // Financial administration holds four list screens. AccountCategoriesViewModel is
            // opened directly, while the other three are wrapped in EntityListViewModel.
            MenuGroup mAdministration = new MenuGroup("TreasuryGroup", Utils.Localization.Language.Translate(32679));
            mAdministration.Items.Add(CreateMenuButton("BusinessAccount", Utils.Localization.Language.Translate(32680), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.BusinessAccountViewModel))
                , "16x16/account_book.png", "32x32/account_book.png", ShowView));
            mAdministration.Items.Add(CreateMenuButton("AccountHeading", Utils.Localization.Language.Translate(31456), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.AccountHeadingViewModel))
                , "16x16/invoice.png", "32x32/invoice.png", ShowView));
            mAdministration.Items.Add(CreateMenuButton("AccountCategorie", Utils.Localization.Language.Translate(32681), new CommandParameter(typeof(ViewModel.AccountCategoriesViewModel))
                , "16x16/invoice_category.png", "32x32/invoice_category.png", ShowView));
            mAdministration.Items.Add(CreateMenuButton("AccountType", Utils.Localization.Language.Translate(32682), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.AccountTypeViewModel))
                , "16x16/invoice-banknote.png", "32x32/invoice-banknote.png", ShowView));
            #endregion

            #region Movimentação
            // Movements holds the ledger, the fixed expenses/revenues list and the budget split
            // button, in that order.
            MenuGroup mMovements = new MenuGroup("MovementGroup", Utils.Localization.Language.Translate(32683));
            mMovements.Items.Add(CreateMenuButton("BusinessAccountLedger", Utils.Localization.Language.Translate(32684), new CommandParameter(typeof(BusinessAccountLedgerViewModel))
                , "16x16/invoice-edit.png", "32x32/invoice-edit.png", ShowView));

            mMovements.Items.Add(CreateMenuButton("ExpensesRevenues", Utils.Localization.Language.Translate(32685), new CommandParameter(typeof(EntityListViewModel), typeof(ViewModel.FixedExpensesAndRevenuesViewModel))
                , "16x16/invoice-delay.png", "32x32/invoice-delay.png", ShowView));
            // The budget split button has no action of its own. Its three entries open budget
            // views by heading, by category and by account.
            SplitMenuButton mAccountBudget = CreateSplitMenuButton("BusinessAccountBudget", Utils.Localization.Language.Translate(37193), "16x16/report_graph.png",
                "32x32/report_graph.png");
            mAccountBudget.Items.Add(CreateMenuButton("BusinessAccountBudgetHeading", Utils.Localization.Language.Translate(34308), new CommandParameter(typeof(AccountHeadingBudgetViewModel)), "16x16/invoice.png",
            "32x32/invoice.png", ShowView));
            mAccountBudget.Items.Add(CreateMenuButton("BusinessAccountBudgetCategory", Utils.Localization.Language.Translate(34309), new CommandParameter(typeof(AccountCategoriesBudgetViewModel)), "16x16/invoice_category.png",
            "32x32/invoice_category.png", ShowView));
            mAccountBudget.Items.Add(CreateMenuButton("BusinessAccountBudgetAccount", Utils.Localization.Language.Translate(31337), new CommandParameter(typeof(BusinessAccountBudgetViewModel)), "16x16/account_book.png",
            "32x32/account_book.png", ShowView));
            // The budget split button is the last entry in the movements group.
            mMovements.Items.Add(mAccountBudget);

            #endregion

            #region Cashier Management
            // Cashier management is one button that opens CashierManagementViewModel.
            MenuGroup mManagement = new MenuGroup("ManagementGroup", Utils.Localization.Language.Translate(47190));
            mManagement.Items.Add(CreateMenuButton("CashierManagement", Utils.Localization.Language.Translate(47129), new CommandParameter(typeof(RalnoRa.ViewModel.CashierManagementViewModel)), "16x16/invoice-edit.png",
            "32x32/invoice-edit.png", ShowView));
            #endregion
            #region Reports
            // The treasury reports group always holds the business account report, opened through
            // ShowReportView.
            MenuGroup mReports = new MenuGroup("Reports", Utils.Localization.Language.Translate(32687));
            mReports.Items.Add(CreateMenuButton("BusinessAccountReports", Utils.Localization.Language.Translate(32688), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.BusinessAccountReport)), "16x16/business_report.png", "32x32/business_report.png", ShowReportView));
            // With a debugger attached, an extra split button of chart and scheduler reports is
            // added to the same group.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                SplitMenuButton mBusinessAccountOtherReports = CreateSplitMenuButton("OtherReports", Utils.Localization.Language.Translate(37696), "charts/Pie.png",
                            "charts/Pie.png");
                mBusinessAccountOtherReports.Items.Add(CreateMenuButton("HeadingReportDemo", Utils.Localization.Language.Translate(37693), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.HeadingChartTableReport)),
                    "16x16/invoice.png", "32x32/invoice.png", ShowChartTableView));
                // This entry uses the same BusinessAccountReport type as the main report button
                // above, but goes through ShowSchedulerReportView, so the handler decides how it
                // is shown.
                mBusinessAccountOtherReports.Items.Add(CreateMenuButton("LedgersSchedulerReport", Utils.Localization.Language.Translate(42189), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.BusinessAccountReport)),
                    "16x16/report_open.png", "32x32/report_open.png", ShowSchedulerReportView));
                mReports.Items.Add(mBusinessAccountOtherReports);
            }


            #endregion

            #region Parameters

            // The parameters group holds one button for TreasuryConfigViewModel.
            MenuGroup mParametersGroup = new MenuGroup("TreasuryConfigGroup", Utils.Localization.Language.Translate(46680));
            mParametersGroup.Items.Add(CreateMenuButton("TreasuryConfig", Utils.Localization.Language.Translate(32690), new CommandParameter(typeof(RalnoRa.ViewModel.TreasuryConfigViewModel)), "16x16/gear.png"
                , "32x32/gear.png", ShowView));
            #endregion

            // The treasury page order is: administration, movements, cashier management, reports,
            // parameters.
            mFlowsPage.Items.Add(mAdministration);
            mFlowsPage.Items.Add(mMovements);
            mFlowsPage.Items.Add(mManagement);
            mFlowsPage.Items.Add(mReports);
            mFlowsPage.Items.Add(mParametersGroup);
            _menu.Items.Add(mFlowsPage);
            #endregion

            #region CRM

            // The CRM page exists only with the CRM module active. The CRM group inside the
            // service-order page does not depend on this check.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_CRM))
            {
                MenuGroup mCrm = new MenuGroup("CrmMenu", Utils.Localization.Language.Translate(30071));

                MenuGroup mCrmGroup = new MenuGroup("CrmGroup", Utils.Localization.Language.Translate(30024));

                // CrmI opens CrmViewModel directly, while CrmG opens EntityListViewModel over
                // CrmEditViewModel.
                mCrmGroup.Items.Add(CreateMenuButton("CrmI", Utils.Localization.Language.Translate(30072), new CommandParameter(typeof(ViewModel.CrmViewModel)), "16x16/invoice.png", "32x32/invoice.png", ShowView));

                mCrmGroup.Items.Add(CreateMenuButton("CrmG", Utils.Localization.Language.Translate(30073), new CommandParameter(typeof(ViewModel.EntityListViewModel), typeof(ViewModel.CrmEditViewModel)), "16x16/invoice.png", "32x32/invoice.png", ShowView));

                MenuGroup mCrmConfig = new MenuGroup("CrmConfig", Utils.Localization.Language.Translate(30074));
                // The configuration group lists queries, categories, priorities, states, load
                // addresses and view configuration. The last one goes through
                // ShowCrmViewConfigView.
                mCrmConfig.Items.Add(CreateMenuButton("CrmO", Utils.Localization.Language.Translate(30075), new CommandParameter(typeof(ViewModel.CrmQueryViewModel)), "16x16/database-internet.png", "32x32/database-internet.png", ShowView));

                mCrmConfig.Items.Add(CreateMenuButton("CrmCat", Utils.Localization.Language.Translate(30076), new CommandParameter(typeof(ViewModel.CrmCategoryViewModel)), "16x16/documents.png", "32x32/documents.png", ShowView));

                mCrmConfig.Items.Add(CreateMenuButton("CrmPri", Utils.Localization.Language.Translate(30077), new CommandParameter(typeof(ViewModel.CrmPriorityViewModel)), "16x16/documents.png", "32x32/documents.png", ShowView));

                mCrmConfig.Items.Add(CreateMenuButton("CrmState", Utils.Localization.Language.Translate(30078), new CommandParameter(typeof(ViewModel.CrmStateViewModel)), "16x16/documents.png", "32x32/documents.png", ShowView));

                mCrmConfig.Items.Add(CreateMenuButton("CrmLoadAddress", Utils.Localization.Language.Translate(31905), new CommandParameter(typeof(EntityListViewModel), typeof(LoadUnloadAddressViewModel)), "16x16/world_map.png", "32x32/world_map.png", ShowView));
                mCrmConfig.Items.Add(CreateMenuButton("CrmViewConfig", Utils.Localization.Language.Translate(37200), new CommandParameter(typeof(ViewModel.CrmViewConfigViewModel)), "16x16/panel_config.png", "32x32/panel_config.png", ShowCrmViewConfigView));


                // The CRM page holds two groups: the CRM actions and their configuration.
                mCrm.Items.Add(mCrmGroup);
                mCrm.Items.Add(mCrmConfig);

                _menu.Items.Add(mCrm);
            }

            #endregion

            #region >>> Scheduler Menu <<<
            // _schedulerGroup is kept in a field and filled with groups whose buttons call methods
            // on _schedulerVM. A null _schedulerVM would make the first method-group conversion
            // throw while the menu is being built, not on a click.
            _schedulerGroup = new MenuGroup("SchedulerMenu", Utils.Localization.Language.Translate(31336));

            #region Appointments Section

            MenuGroup mScheduler_AppoitiFunctions = new MenuGroup("Scheduler_AppoitmentGroup", Utils.Localization.Language.Translate(38772));


            // The strings "open" and "delete" are the parameters handed to OpenAppointment and
            // DeleteAppointment.
            mScheduler_AppoitiFunctions.Items.Add(CreateMenuButton("Scheduler_open_appointment", Utils.Localization.Language.Translate(37408), "open",
                            "16x16/calendar-edit.png", "32x32/calendar-edit.png", _schedulerVM.OpenAppointment));


            mScheduler_AppoitiFunctions.Items.Add(CreateMenuButton("Scheduler_delete_appointment", Utils.Localization.Language.Translate(37409), "delete",
                "16x16/calendar-delete.png", "32x32/calendar-delete.png", _schedulerVM.DeleteAppointment));
            #endregion

            #region Views and Filters Section



            #region Views

            // The five view buttons are check buttons. Each one's checked state is bound one-way
            // to a separate boolean-named property on _schedulerVM, and all of them share
            // SelectViewType as the handler.
            MenuGroup mScheduler_Views = new MenuGroup("Scheduler_ViewsGroup", Utils.Localization.Language.Translate(30367));
            // ToString("D") turns the enum member into its underlying integer written as a decimal
            // string. The parameter therefore carries a number such as "2" rather than "Day", and
            // renumbering the enum changes what SelectViewType receives. The second argument,
            // "ViewGroup", is shared by all five view buttons.
            mScheduler_Views.Items.Add(CreateCheckMenuButton("Scheduler_dayView", Utils.Localization.Language.Translate(10337), new CommandParameter(((Entities.SchedulerViewType.Day).ToString("D")), "ViewGroup"),
                "16x16/day_view.png", "32x32/day_view.png", _schedulerVM.SelectViewType,
                new Framework.BindingOperation(_schedulerVM, "SchedulerViewTypeDay", Framework.ModeOfBinding.OneWay)));

            mScheduler_Views.Items.Add(CreateCheckMenuButton("Scheduler_workWeekView", Utils.Localization.Language.Translate(31458), new CommandParameter(((Entities.SchedulerViewType.WorkWeek).ToString("D")), "ViewGroup"),
                "16x16/work_week_view.png", "32x32/work_week_view.png", _schedulerVM.SelectViewType,
                new Framework.BindingOperation(_schedulerVM, "SchedulerViewTypeWorkWeek", Framework.ModeOfBinding.OneWay)));

            mScheduler_Views.Items.Add(CreateCheckMenuButton("Scheduler_weekview", Utils.Localization.Language.Translate(31459), new CommandParameter(((Entities.SchedulerViewType.Week).ToString("D")), "ViewGroup"),
                "16x16/week_view.png", "32x32/week_view.png", _schedulerVM.SelectViewType,
                new Framework.BindingOperation(_schedulerVM, "SchedulerViewTypeWeek", Framework.ModeOfBinding.OneWay)));

            mScheduler_Views.Items.Add(CreateCheckMenuButton("Scheduler_monthView", Utils.Localization.Language.Translate(10321), new CommandParameter(((Entities.SchedulerViewType.Month).ToString("D")), "ViewGroup"),
                "16x16/month_view.png", "32x32/month_view.png", _schedulerVM.SelectViewType,
                new Framework.BindingOperation(_schedulerVM, "SchedulerViewTypeMonth", Framework.ModeOfBinding.OneWay)));

            mScheduler_Views.Items.Add(CreateCheckMenuButton("Scheduler_timeLine", Utils.Localization.Language.Translate(31460), new CommandParameter(((Entities.SchedulerViewType.Timeline).ToString("D")), "ViewGroup"),
                "16x16/time_line_view.png", "32x32/time_line_view.png", _schedulerVM.SelectViewType,
                new Framework.BindingOperation(_schedulerVM, "SchedulerViewTypeTimeLine", Framework.ModeOfBinding.OneWay)));

            #endregion

            #region Group Views
            // The grouping buttons follow the same pattern with SchedulerGroupType values, the
            // shared name "GroupingGroup" and SelectGroupType as the handler.
            MenuGroup mScheduler_Grouping = new MenuGroup("Scheduler_GroupingGroup", Utils.Localization.Language.Translate(31325));

            // The check state comes from _schedulerVM properties such as SelectGroupTypeNone
            // through a one-way binding. Clicking calls SelectGroupType; it does not write the
            // bound property directly.
            mScheduler_Grouping.Items.Add(CreateCheckMenuButton("Scheduler_groupingNone", Utils.Localization.Language.Translate(10493), new CommandParameter(((Entities.SchedulerGroupType.None).ToString("D")), "GroupingGroup"),
                "16x16/clear_blue.png", "32x32/clear_blue.png", _schedulerVM.SelectGroupType, new Framework.BindingOperation(_schedulerVM, "SelectGroupTypeNone", Framework.ModeOfBinding.OneWay)));

            mScheduler_Grouping.Items.Add(CreateCheckMenuButton("Scheduler_groupingData", Utils.Localization.Language.Translate(13016), new CommandParameter(((Entities.SchedulerGroupType.Date).ToString("D")), "GroupingGroup"),
                "16x16/calendar.png", "32x32/calendar.png", _schedulerVM.SelectGroupType, new Framework.BindingOperation(_schedulerVM, "SelectGroupTypeDate", Framework.ModeOfBinding.OneWay)));

            mScheduler_Grouping.Items.Add(CreateCheckMenuButton("Scheduler_groupingResource", Utils.Localization.Language.Translate(31498), new CommandParameter(((Entities.SchedulerGroupType.Resource).ToString("D")), "GroupingGroup"),
                "16x16/employees.png", "32x32/employees.png", _schedulerVM.SelectGroupType, new Framework.BindingOperation(_schedulerVM, "SelectGroupTypeResource", Framework.ModeOfBinding.OneWay)));
            #endregion

            #region Resources Group

            // The resources group is shown or hidden by a one-way binding to _schedulerVM's
            // SchedulerOwnEvents property, instead of a fixed Visible value.
            MenuGroup mScheduler_Resources = new MenuGroup("Scheduler_ResourcesGroup", Utils.Localization.Language.Translate(38773));
            mScheduler_Resources.VisibleBinding = new Framework.BindingOperation(_schedulerVM, "SchedulerOwnEvents", Framework.ModeOfBinding.OneWay);

            // Every resource filter button binds to the same SelectedRibbonButtonEntityType
            // property through MatchValueToParameterConveter, each with its own converter
            // parameter. Here that parameter is "all", while the button's key is "Scheduler_all".
            mScheduler_Resources.Items.Add(CreateCheckMenuButton("Scheduler_all", Utils.Localization.Language.Translate(32862), new CommandParameter("all"),
                "16x16/resources.png", "32x32/resources.png", _schedulerVM.FilterResourcesType,
                new Framework.BindingOperation(_schedulerVM, "SelectedRibbonButtonEntityType", "RalnoRa.GC.Utils.MatchValueToParameterConveter", "all", Framework.ModeOfBinding.OneWay)));


            // The entities split button has no action of its own. Its entries are the all-entities
            // button plus one button per entity type read from the data provider below.
            SplitMenuButton mSplit_Scheduler_Entities = CreateSplitMenuButton("Scheduler_entities", Utils.Localization.Language.Translate(32665),
                "16x16/entityType.png", "32x32/entityType.png");
            // All-entities passes typeof(Entities.Entity) with no ExtraData. The per-type buttons
            // pass the same type with ExtraData set, so FilterResourcesType can only tell them
            // apart through ExtraData.
            mSplit_Scheduler_Entities.Items.Add(CreateCheckMenuButton("allEntities", Utils.Localization.Language.Translate(32863), new CommandParameter(typeof(Entities.Entity)),
                "16x16/entityType.png", "32x32/entityType.png", _schedulerVM.FilterResourcesType,
                new Framework.BindingOperation(_schedulerVM, "SelectedRibbonButtonEntityType", "RalnoRa.GC.Utils.MatchValueToParameterConveter", "allEntities", Framework.ModeOfBinding.OneWay)));

            // A new EntityTypesProvider reads every entity type while the menu is being built, so
            // the list reflects the data at that moment. With no types returned, the split list
            // holds only the all-entities button.
            foreach (Entities.EntityTypes entityType in new Data.EntityTypesProvider().GetAll())
            {
                // Key, converter parameter and ExtraData all come from the type's Id. For Id 3,
                // the key and converter parameter are both "entity3" and ExtraData is 3. Two types
                // sharing an Id would share a key and a converter parameter.
                mSplit_Scheduler_Entities.Items.Add(CreateCheckMenuButton("entity" + entityType.Id, entityType.Description, new CommandParameter(typeof(Entities.Entity)) { ExtraData = entityType.Id },
                "16x16/customer.png", "32x32/customer.png", _schedulerVM.FilterResourcesType,
                new Framework.BindingOperation(_schedulerVM, "SelectedRibbonButtonEntityType", "RalnoRa.GC.Utils.MatchValueToParameterConveter", "entity" + entityType.Id, Framework.ModeOfBinding.OneWay)));
            }

            mScheduler_Resources.Items.Add(mSplit_Scheduler_Entities);


            // For users and items the converter parameters are "users" and "items", while the keys
            // are "Scheduler_users" and "Scheduler_items". The binding compares the parameter, not
            // the key.
            mScheduler_Resources.Items.Add(CreateCheckMenuButton("Scheduler_users", Utils.Localization.Language.Translate(30008), new CommandParameter(typeof(Entities.UserBE)),
                "16x16/employee.png", "32x32/employee.png", _schedulerVM.FilterResourcesType,
                new Framework.BindingOperation(_schedulerVM, "SelectedRibbonButtonEntityType", "RalnoRa.GC.Utils.MatchValueToParameterConveter", "users", Framework.ModeOfBinding.OneWay)));
            mScheduler_Resources.Items.Add(CreateCheckMenuButton("Scheduler_items", Utils.Localization.Language.Translate(30010), new CommandParameter(typeof(Entities.ItemBE)),
                "16x16/shipment.png", "32x32/shipment.png", _schedulerVM.FilterResourcesType,
                new Framework.BindingOperation(_schedulerVM, "SelectedRibbonButtonEntityType", "RalnoRa.GC.Utils.MatchValueToParameterConveter", "items", Framework.ModeOfBinding.OneWay)));


            #endregion

            #region FilterGroups

            MenuGroup mScheduler_FilterGroups = new MenuGroup("Scheduler_FilterGroups", Utils.Localization.Language.Translate(37379));
            // The filter groups group uses the same SchedulerOwnEvents visibility binding as the
            // resources group. Nothing is added to its Items in this method.
            mScheduler_FilterGroups.VisibleBinding = new Framework.BindingOperation(_schedulerVM, "SchedulerOwnEvents", Framework.ModeOfBinding.OneWay);
            #endregion

            #endregion

            #region Print Section
            MenuGroup mScheduler_PrintGroup = new MenuGroup("Scheduler_PrintGroup", Utils.Localization.Language.Translate(32691));
            // Print preview, refresh and the two preference buttons pass fixed strings
            // ("printPreview", "refreshData", "open", "userPreferences") to their _schedulerVM
            // handlers.
            mScheduler_PrintGroup.Items.Add(CreateMenuButton("Scheduler_printPreview", Utils.Localization.Language.Translate(32692), "printPreview",
                "16x16/print_preview.png", "32x32/print_preview.png", _schedulerVM.PreviewPrint));
            #endregion

            #region DataView

            MenuGroup mScheduler_DataGroup = new MenuGroup("Scheduler_DataGroup", Utils.Localization.Language.Translate(32693));
            mScheduler_DataGroup.Items.Add(CreateMenuButton("Scheduler_refreshData", Utils.Localization.Language.Translate(32694), "refreshData",
                "16x16/invoice-execute.png", "32x32/invoice-execute.png", _schedulerVM.RefreshData));

            #endregion

            #region Preferences Section
            MenuGroup mScheduler_PreferencesGroup = new MenuGroup("Scheduler_PreferencesGroup", Utils.Localization.Language.Translate(32695));
            mScheduler_PreferencesGroup.Items.Add(CreateMenuButton("Scheduler_generalPreferences", Utils.Localization.Language.Translate(36870), "open",
                "16x16/gear.png", "32x32/gear.png", _schedulerVM.SchedulerSettingsMenu));
            mScheduler_PreferencesGroup.Items.Add(CreateMenuButton("Scheduler_userPreferences", Utils.Localization.Language.Translate(36871), "userPreferences",
                "16x16/gear_user.png", "32x32/gear_user.png", _schedulerVM.ChangeSchedulerUserSettings));




            #endregion

            // The scheduler page's group order is: appointments, views, grouping, resources,
            // filter groups, print, data, preferences.
            _schedulerGroup.Items.Add(mScheduler_AppoitiFunctions);
            _schedulerGroup.Items.Add(mScheduler_Views);
            _schedulerGroup.Items.Add(mScheduler_Grouping);
            _schedulerGroup.Items.Add(mScheduler_Resources);
            _schedulerGroup.Items.Add(mScheduler_FilterGroups);
            _schedulerGroup.Items.Add(mScheduler_PrintGroup);
            _schedulerGroup.Items.Add(mScheduler_DataGroup);
            _schedulerGroup.Items.Add(mScheduler_PreferencesGroup);

            // The scheduler page is always added, after CRM.
            _menu.Items.Add(_schedulerGroup);
            #endregion

            #region >>> UserTasks <<<

            // Everything in the user-tasks page needs ShowUserTasksThings. Without it,
            // _userTasksGroup is not assigned here and _userTasksVM.UserTasksGroup is not set.
            if (ShowUserTasksThings)
            {
                #region >> UserTasks Group
                MenuGroup mUserTasks_Edit = new MenuGroup("UserTasks_Edit", Utils.Localization.Language.Translate(38907));

                // New, open and delete pass "new", "open" and "delete" to three different
                // _userTasksVM methods.
                mUserTasks_Edit.Items.Add(CreateMenuButton("UserTasks_New_Task", Utils.Localization.Language.Translate(30945), "new",
                    "16x16/UserTask_Add.png", "32x32/UserTask_Add.png", _userTasksVM.NewUserTask));

                mUserTasks_Edit.Items.Add(CreateMenuButton("UserTasks_Open_Task", Utils.Localization.Language.Translate(30308), "open",
                    "16x16/UserTask_Edit.png", "32x32/UserTask_Edit.png", _userTasksVM.EditUserTask));

                mUserTasks_Edit.Items.Add(CreateMenuButton("UserTasks_Delete_Task", Utils.Localization.Language.Translate(30309), "delete",
                    "16x16/delete.png", "32x32/delete.png", _userTasksVM.DeleteUserTask));

                MenuGroup mTaskResources = new MenuGroup("UserTasks_Resources", Utils.Localization.Language.Translate(38960));

                // The resource manager button passes "userResourceManager" to ResourceTaskManager.
                mTaskResources.Items.Add(CreateMenuButton("UserTasks_Resources_Manager", Utils.Localization.Language.Translate(38961), "userResourceManager",
                   "16x16/picture_frame.png", "32x32/picture_frame.png", _userTasksVM.ResourceTaskManager));

                // The permissions button is created with Visible = false and still added, so it is
                // part of mTaskResources but not displayed unless something sets Visible later. It
                // points at the same ResourceTaskManager handler, with the string "delete".
                MenuButton mTaskPermissions = CreateMenuButton("UserTasks_Permissions", Utils.Localization.Language.Translate(38962), "delete",
                    "16x16/user_lock.png", "32x32/user_lock.png", _userTasksVM.ResourceTaskManager);
                mTaskPermissions.Visible = false;
                mTaskResources.Items.Add(mTaskPermissions);

                MenuGroup mUserTasks_Actions = new MenuGroup("UserTasks_Actions", Utils.Localization.Language.Translate(38911));

                // Mark complete and assign share ActionUserTask as the handler. Only the strings
                // "markComplete" and "assignTo" tell them apart.
                mUserTasks_Actions.Items.Add(CreateMenuButton("UserTasks_MarkComplete_Task", Utils.Localization.Language.Translate(38908), "markComplete",
                    "16x16/ok.png", "32x32/ok.png", _userTasksVM.ActionUserTask));

                mUserTasks_Actions.Items.Add(CreateMenuButton("UserTasks_Assign_Task", Utils.Localization.Language.Translate(38909), "assignTo",
                    "16x16/UserTask_ArrowRight.png", "32x32/UserTask_ArrowRight.png", _userTasksVM.ActionUserTask));

                // Attaching a file goes through AttachFileFromMain with the string "attachFile".
                mUserTasks_Actions.Items.Add(CreateMenuButton("UserTasks_AttachFile_Task", Utils.Localization.Language.Translate(38910), "attachFile",
                    "16x16/attach.png", "32x32/attach.png", _userTasksVM.AttachFileFromMain));

                MenuGroup mUserTasks_CurrentView = new MenuGroup("UserTasks_CurrentView", Utils.Localization.Language.Translate(38963));

                // The three layout buttons (simple, priority, gantt) all call ShowTaskView. The
                // string parameter is what picks the layout.
                MenuGroup mUserTasks_DifferentGalleryViews = new MenuGroup("GroupTaskViews", Utils.Localization.Language.Translate(38964));

                mUserTasks_DifferentGalleryViews.Items.Add(CreateMenuButton("UserTasks_Options_NormalView", Utils.Localization.Language.Translate(38965), "simple",
                    "16x16/listTask.png", "32x32/listTask.png", ShowTaskView));

                mUserTasks_DifferentGalleryViews.Items.Add(CreateMenuButton("UserTasks_Options_PriorityView", Utils.Localization.Language.Translate(38967), "priority",
                    "16x16/exclamation.png", "32x32/exclamation.png", ShowTaskView));

                mUserTasks_DifferentGalleryViews.Items.Add(CreateMenuButton("UserTasks_Options_GanttView", Utils.Localization.Language.Translate(38969), "gantt",
                    "16x16/gantt.png", "32x32/gantt.png", ShowTaskView));

                // GalleryMenuGroup is constructed with an empty string, then given its Key and
                // Caption through the object initializer. It wraps the three-layout group.
                GalleryMenuGroup mUserTasks_GalleryViewOptions = new GalleryMenuGroup("")
                {
                    Key = "GaleryTaskViews",
                    Caption = Utils.Localization.Language.Translate(38964)
                };
                mUserTasks_GalleryViewOptions.Items.Add(mUserTasks_DifferentGalleryViews);

                mUserTasks_CurrentView.Items.Add(mUserTasks_GalleryViewOptions);
                // Detail and filter are check buttons with no binding argument, and their
                // CommandParameter strings "detail" and "filter" also go to ShowTaskView. That
                // handler therefore receives five distinct strings in all.
                mUserTasks_CurrentView.Items.Add(CreateCheckMenuButton("UserTasks_Options_DetailView", Utils.Localization.Language.Translate(38966),
                            new CommandParameter("detail"), "16x16/listTask_detail.png",
                            "32x32/listTask_detail.png", ShowTaskView));
                mUserTasks_CurrentView.Items.Add(CreateCheckMenuButton("UserTasks_Options_FilterView", Utils.Localization.Language.Translate(30582),
                        new CommandParameter("filter"), "16x16/filter.png",
                        "32x32/filter.png", ShowTaskView));

                // The reports group and its split button are both keyed "UserTaskReportGroup". The
                // split button holds three reports: by user, by department and by project.
                MenuGroup mUserTasks_Reports = new MenuGroup("UserTaskReportGroup", Utils.Localization.Language.Translate(30004));

                SplitMenuButton mUserTasks_ReportsButton = CreateSplitMenuButton("UserTaskReportGroup", Utils.Localization.Language.Translate(30004), "16x16/report.png", "32x32/report.png");
                mUserTasks_ReportsButton.Items.Add(CreateMenuButton("UserTaskByUser", Utils.Localization.Language.Translate(39160), new CommandParameter(typeof(GC.Reports.Model.UserTaskByUserReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                mUserTasks_ReportsButton.Items.Add(CreateMenuButton("UserTaskByDepartment", Utils.Localization.Language.Translate(39161), new CommandParameter(typeof(GC.Reports.Model.UserTaskByDepartmentReport)),
                      "16x16/report_open.png", "32x32/report_open.png",
                      a => { ShowReportView(a); }));
                mUserTasks_ReportsButton.Items.Add(CreateMenuButton("UserTaskByProject", Utils.Localization.Language.Translate(39162), new CommandParameter(typeof(GC.Reports.Model.UserTaskByProjectReport)),
                      "16x16/report_open.png", "32x32/report_open.png",
                      a => { ShowReportView(a); }));

                mUserTasks_Reports.Items.Add(mUserTasks_ReportsButton);

                // The settings group and its single button share one translated caption, and the
                // button calls OpenUserTaskConfigurations.
                MenuGroup mUserTasks_Options = new MenuGroup("UserTasks_SettingsGroup", Utils.Localization.Language.Translate(39192));
                mUserTasks_Options.Items.Add(CreateMenuButton("UserTasks_Settings", Utils.Localization.Language.Translate(39192), "UserTasks_Settings",
                                    "16x16/gear.png", "32x32/gear.png", _userTasksVM.OpenUserTaskConfigurations));


                // The user-tasks page's group order is: edit, resources, actions, an empty
                // print-options group, current view, an empty manage-view group, reports,
                // settings.
                _userTasksGroup = new MenuGroup("UserTasksMenu", Utils.Localization.Language.Translate(38906));
                _userTasksGroup.Items.Add(mUserTasks_Edit);

                _userTasksGroup.Items.Add(mTaskResources);

                _userTasksGroup.Items.Add(mUserTasks_Actions);
                _userTasksGroup.Items.Add(new MenuGroup("UserTasks_PrintOptions", Utils.Localization.Language.Translate(39215)));
                _userTasksGroup.Items.Add(mUserTasks_CurrentView);

                _userTasksGroup.Items.Add(new MenuGroup("UserTasks_ManageView", Utils.Localization.Language.Translate(30367)));
                _userTasksGroup.Items.Add(mUserTasks_Reports);

                _userTasksGroup.Items.Add(mUserTasks_Options);

                // The user-tasks page goes into _menu after the scheduler page.
                _menu.Items.Add(_userTasksGroup);

                // The view model receives a reference to the finished page only after it has been
                // filled and added to _menu.
                _userTasksVM.UserTasksGroup = _userTasksGroup;
                #endregion
            }
            #endregion

            #region Reports Menu

            #region >System Reports<
            // mSystemReports is the reports page. Its groups, in order, are: system reports,
            // optional dynamic reports, charts, optional dynamic charts, maps, optional
            // spreadsheet group, dashboard.
            MenuGroup mSystemReports = new MenuGroup("ReportsMenu", Utils.Localization.Language.Translate(30004));

            MenuGroup mReportsGroup = new MenuGroup("ReportsGroup", Utils.Localization.Language.Translate(38014));

            #region > Sales Reports
            // The sales reports split button collects single reports, a totals sub-split and a
            // comparison sub-split, with separators between these parts.
            SplitMenuButton mSalesReportsButton = CreateSplitMenuButton("SaleReportsGroup", Utils.Localization.Language.Translate(30043),
                "16x16/report.png", "32x32/report.png");

            #region >> Issued Sales
            // ExtraData = EDocumentType.SalesDocument makes these report types build their sales
            // variants. The purchase and stock sections reuse some of the same report types with
            // their own document type.
            mSalesReportsButton.Items.Add(CreateMenuButton("IssuedSales", Utils.Localization.Language.Translate(30044), new CommandParameter(typeof(GC.Reports.Model.IssuedSalesReport)) { ExtraData = EDocumentType.SalesDocument },
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >> Issued Sales Details
            mSalesReportsButton.Items.Add(CreateMenuButton("IssuedSalesDetails", Utils.Localization.Language.Translate(30045), new CommandParameter(typeof(GC.Reports.Model.DetailSalesReport)) { ExtraData = EDocumentType.SalesDocument },
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Vendas
            // Totals opens CrmSummaryViewModel through ShowView rather than a report type through
            // ShowReportView. The purchases section reuses it with
            // EDocumentType.PurchasesDocument.
            mSalesReportsButton.Items.Add(CreateMenuButton("Totals", Utils.Localization.Language.Translate(32696), new CommandParameter(typeof(ViewModel.CrmSummaryViewModel)) { ExtraData = EDocumentType.SalesDocument },
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowView(a); }));
            #endregion

            #region >> Profit Report
            // The profit report carries no ExtraData, unlike the issued-sales reports above it.
            mSalesReportsButton.Items.Add(CreateMenuButton("ProfitReport", Utils.Localization.Language.Translate(30053), new CommandParameter(typeof(GC.Reports.Model.ProfitReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >> Hours Sales Report
            mSalesReportsButton.Items.Add(CreateMenuButton("HoursSalesReport", Utils.Localization.Language.Translate(37400), new CommandParameter(typeof(GC.Reports.Model.HoursSalesReport)) { ExtraData = EDocumentType.SalesDocument },
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >Sales Pending Report<

            // Pending conversions and pending order details are report types from the
            // RalnoRa.GC.Reports namespace, not from its Model namespace.
            mSalesReportsButton.Items.Add(CreateMenuButton("SalesPendingReport", Utils.Localization.Language.Translate(38340), new CommandParameter(typeof(RalnoRa.GC.Reports.SalesPendingConversionsReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >Sales Order Details Pending Report<

            mSalesReportsButton.Items.Add(CreateMenuButton("SaleDetailsPendingConversionReport", Utils.Localization.Language.Translate(40318), new CommandParameter(typeof(RalnoRa.GC.Reports.SaleDetailsPendingConversionReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >Issued Sales Tree Details<

            // DetailSalesTreeReport appears here with SalesDocument and in the purchases section
            // with PurchasesDocument.
            mSalesReportsButton.Items.Add(CreateMenuButton("TreeIssuedSalesDetails", Utils.Localization.Language.Translate(39381), new CommandParameter(typeof(GC.Reports.Model.DetailSalesTreeReport)) { ExtraData = EDocumentType.SalesDocument },
                      "16x16/report_open.png", "32x32/report_open.png",
                      a => { ShowReportView(a); }));
            #endregion

            #region>Advancement Documents

            mSalesReportsButton.Items.Add(CreateMenuButton("AdvancementDocumentsReport", Utils.Localization.Language.Translate(40868), new CommandParameter(typeof(GC.Reports.AdvancementDocumentsReport)),
                      "16x16/report_open.png", "32x32/report_open.png",
                      a => { ShowReportView(a); }));

            #endregion

            // Separators are items in the split button's list, so their positions among the Add
            // calls decide where the visual breaks fall.
            mSalesReportsButton.Items.Add(new RalnoRa.Framework.MenuItemSeparator());

            #region >>Sales & Authorization Receipts Totalled reports reports<<

            // The totals sub-split collects all "total by …" reports. It is inserted into the
            // sales split button after the separator.
            SplitMenuButton mTotalSalesReport = CreateSplitMenuButton("TotalSalesReports", Utils.Localization.Language.Translate(46238),
                "16x16/report.png", "32x32/report.png");

            // Per-month, per-hour, by group, per item group per year, by item/customer and the
            // other totals without ExtraData leave the document type to the report. Per-day, PLU
            // and by-entity pass SalesDocument explicitly.
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalPerMonth", Utils.Localization.Language.Translate(46242), new CommandParameter(typeof(GC.Reports.Model.TotalSalesPerMonthReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

            #region >> Totais de Venda POR DIA
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalSalesPerDay", Utils.Localization.Language.Translate(30046), new CommandParameter(typeof(GC.Reports.Model.TotalSalesPerDayReport)) { ExtraData = EDocumentType.SalesDocument },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >> Total sales per Hour
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalPerHour", Utils.Localization.Language.Translate(35309), new CommandParameter(typeof(GC.Reports.Model.TotalPerHourReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >> Total Sales by Group
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalSalesByGroup", Utils.Localization.Language.Translate(46240), new CommandParameter(typeof(GC.Reports.Model.TotalSalesByGroupReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Venda PER ITEM GROUP PER YEAR
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalByItemGroupPerYear", Utils.Localization.Language.Translate(46241), new CommandParameter(typeof(GC.Reports.Model.TotalByItemGroupPerYearReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Venda Por item (PLU)
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalSalesPLU", Utils.Localization.Language.Translate(30051), new CommandParameter(typeof(GC.Reports.Model.TotalSalesPLUReport)) { ExtraData = EDocumentType.SalesDocument },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Venda Por entidade
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalSalesByEntity", Utils.Localization.Language.Translate(32697), new CommandParameter(typeof(GC.Reports.Model.TotalSalesByEntityReport)) { ExtraData = EDocumentType.SalesDocument },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Venda Por Item/Entidade
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalByItemAndCustomer", Utils.Localization.Language.Translate(46243), new CommandParameter(typeof(GC.Reports.Model.TotalByItemAndCustomerReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Venda POR TERMINAL
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalByTerminal", Utils.Localization.Language.Translate(30049), new CommandParameter(typeof(GC.Reports.Model.TotalByTerminalReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Venda POR VENDEDOR
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalBySalesman", Utils.Localization.Language.Translate(46244), new CommandParameter(typeof(GC.Reports.Model.TotalBySalesmanReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Venda PLU por Vendedor
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalSalesPluBySalesman", Utils.Localization.Language.Translate(35304), new CommandParameter(typeof(GC.Reports.Model.TotalSalesPluBySalesmanReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Venda POR FORMA DE PAGAMENTO
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalByPaymentType", Utils.Localization.Language.Translate(30055), new CommandParameter(typeof(GC.Reports.Model.TotalByPaymentTypeReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Venda POR CODIGO POSTAL
            // TotalByPostalCode is named without the Report suffix that its neighbours carry, so a
            // search by that suffix misses it.
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalByPostalCode", Utils.Localization.Language.Translate(46245), new CommandParameter(typeof(GC.Reports.Model.TotalByPostalCode)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >> Totais de Venda POR ZONA DE VENDA
            mTotalSalesReport.Items.Add(CreateMenuButton("SalesBySalesZone", Utils.Localization.Language.Translate(46246), new CommandParameter(typeof(GC.Reports.Model.SalesBySalesZoneReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >> Total de Vendas por Ano/Mês
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalSalesPerYearMonthReport", Utils.Localization.Language.Translate(46311), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.TotalSalesPerYearMonthReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >> Total de Vendas por item/mês
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalSalesItemsPerMonthReport", Utils.Localization.Language.Translate(46269), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.TotalSalesItemsPerMonthReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >> Total de Vendas por cliente/mês
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalCustomerPerMonthReport", Utils.Localization.Language.Translate(46315), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.TotalCustomerPerMonthReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >>> Totais Total de Vendas Com iva Desagrupado somados
            mTotalSalesReport.Items.Add(CreateMenuButton("TotalPurchasesAndSalesReport", Utils.Localization.Language.Translate(46460), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.TotalPurchasesAndSalesReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            // The table, card and item-per-table totals are listed only when XDProgram is GC or
            // GCSTORE, and they are appended at the end of the totals sub-split.
            if (Utils.SolroMex.XDProgram == License.XDProg.GC || Utils.SolroMex.XDProgram == License.XDProg.GCSTORE)
            {
                #region >> Totais de Venda POR TABELA
                mTotalSalesReport.Items.Add(CreateMenuButton("TotalTableReport", Utils.Localization.Language.Translate(46247), new CommandParameter(typeof(GC.Reports.Model.TotalTableReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de Venda POR CARTÃO

                mTotalSalesReport.Items.Add(CreateMenuButton("TotalSerialCard", Utils.Localization.Language.Translate(46248), new CommandParameter(typeof(GC.Reports.Reports.TotalSerialCard)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de Venda por Item e por Tabela

                mTotalSalesReport.Items.Add(CreateMenuButton("TotalItemsPerTable", Utils.Localization.Language.Translate(46249), new CommandParameter(typeof(GC.Reports.Reports.TotalItemsPerTableReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion
            }

            // The totals sub-split joins the sales split button after the first separator, ahead
            // of the online-platform reports.
            mSalesReportsButton.Items.Add(mTotalSalesReport);

            #endregion

            #region >> OnlineOrderPlatform Issued Sales
            // Four online-platform reports and the eco tax report follow the totals sub-split.
            // Each opens through ShowReportView.
            mSalesReportsButton.Items.Add(CreateMenuButton("IssuedSalesOnlinePLataforms", Utils.Localization.Language.Translate(42190), new CommandParameter(typeof(GC.Reports.Model.OnlinePlatformIssuedDocumentsReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            #endregion

            #region >> OnlinePlatform Issued Sales Details
            mSalesReportsButton.Items.Add(CreateMenuButton("IssuedSalesDetailsOnlinePLataforms", Utils.Localization.Language.Translate(42191), new CommandParameter(typeof(GC.Reports.Model.OnlinePlatformIssuedDocumentsDetailsReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            #endregion

            #region >> Totais de Venda por Plataformas Online
            mSalesReportsButton.Items.Add(CreateMenuButton("TotalPerOnlinePlatform", Utils.Localization.Language.Translate(42192), new CommandParameter(typeof(GC.Reports.Reports.TotalPerOnlinePlatformReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >> Vendas por Plataformas Online por Tempo
            mSalesReportsButton.Items.Add(CreateMenuButton("OnlinePlatformSalesByTime", Utils.Localization.Language.Translate(42193), new CommandParameter(typeof(GC.Reports.Model.OnlinePlatformSalesByTimeReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >> Eco Tax Report
            mSalesReportsButton.Items.Add(CreateMenuButton("EcoTax", Utils.Localization.Language.Translate(47270), new CommandParameter(typeof(GC.Reports.Reports.EcoTaxReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            // The second separator divides the online-platform and eco tax entries from the
            // comparison sub-split.
            mSalesReportsButton.Items.Add(new RalnoRa.Framework.MenuItemSeparator());

            #region >> Comparison Sales Reports <<

            // The comparison sub-split collects the year-over-year, monthly and yearly comparisons
            // by entity, item and family.
            SplitMenuButton mComparisonSalesPer = CreateSplitMenuButton("ComparisonReports", Utils.Localization.Language.Translate(42194),
                "16x16/report.png", "32x32/report.png");

            #region >> Totais de Venda POR DIA ANO A ANO
            mComparisonSalesPer.Items.Add(CreateMenuButton("TotalPerDayByYear", Utils.Localization.Language.Translate(39388), new CommandParameter(typeof(GC.Reports.Reports.TotalPerDayByYear)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region >>Sales By Entity Report Monthly

            mComparisonSalesPer.Items.Add(CreateMenuButton("TotalMonthlyByEntityReport", Utils.Localization.Language.Translate(39389), new CommandParameter(typeof(GC.Reports.Reports.TotalMonthlyByEntitySalesReport)),
                  "16x16/report_open.png", "32x32/report_open.png",
                  a => { ShowReportView(a); }));
            #endregion

            #region >>Sales By Entity Report Yearly

            mComparisonSalesPer.Items.Add(CreateMenuButton("TotalYearlyByEntityReport", Utils.Localization.Language.Translate(39405), new CommandParameter(typeof(GC.Reports.Reports.TotalYearlyByEntitySalesReport)),
                  "16x16/report_open.png", "32x32/report_open.png",
                  a => { ShowReportView(a); }));
            #endregion

            #region >>Sales By Item Report Monthly

            mComparisonSalesPer.Items.Add(CreateMenuButton("TotalMonthlyByItemReport", Utils.Localization.Language.Translate(39400), new CommandParameter(typeof(GC.Reports.Reports.TotalMonthlyByItemSalesReport)),
                  "16x16/report_open.png", "32x32/report_open.png",
                  a => { ShowReportView(a); }));
            #endregion

            #region >>Sales By Item Report Yearly

            mComparisonSalesPer.Items.Add(CreateMenuButton("TotalYearlyByItemReport", Utils.Localization.Language.Translate(39401), new CommandParameter(typeof(GC.Reports.Reports.TotalYearlyByItemSalesReport)),
                  "16x16/report_open.png", "32x32/report_open.png",
                  a => { ShowReportView(a); }));
            #endregion

            #region >>Sales By Family Report Monthly

            mComparisonSalesPer.Items.Add(CreateMenuButton("TotalMonthlyByFamilyReport", Utils.Localization.Language.Translate(39394), new CommandParameter(typeof(GC.Reports.Reports.TotalMonthlyByFamilySalesReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #endregion

            #region >>Sales By Family Report Yearly
            mComparisonSalesPer.Items.Add(CreateMenuButton("TotalYearlyByFamilyReport", Utils.Localization.Language.Translate(39395), new CommandParameter(typeof(GC.Reports.Reports.TotalYearlyByFamilySalesReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            // The comparison sub-split is added after the second separator. The electronic invoice
            // and public-entities reports, when present, are appended after it.
            mSalesReportsButton.Items.Add(mComparisonSalesPer);

            #endregion

            #endregion

            #region >> Electronic Invoice Report
            // With the electronic documents module active, the electronic invoice report is
            // appended at the end of the sales split button.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_ElectronicDocuments))
            {
                mSalesReportsButton.Items.Add(CreateMenuButton("ElectronicInvoiceReport", Utils.Localization.Language.Translate(40150), new CommandParameter(typeof(GC.Reports.Model.ElectronicInvoiceReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            }
            #region > Public Entities Reports
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Extra_Public_Entities))
            {
                // This caption is a literal string and is shown as written in every language. The
                // public entities module controls whether the entry appears.
                mSalesReportsButton.Items.Add(CreateMenuButton("PublicEntitiesIssuedSalesReport", "Faturação ao Estado e Entidades Públicas", new CommandParameter(typeof(RalnoRa.GC.Reports.Model.PublicEntitiesIssuedSalesReport)),
"16x16/report_open.png", "32x32/report_open.png",
a => { ShowReportView(a); }));
            }
            #endregion
            #endregion

            // The sales reports split button always goes into the reports group, first.
            mReportsGroup.Items.Add(mSalesReportsButton);

            #endregion

            #region > Purchase Reports
            // Purchase reports follow the same module check as the purchase documents page.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_PurchasesDocuments))
            {
                SplitMenuButton mPurchaseReportsButton = CreateSplitMenuButton("PurchaseReportsGroup", Utils.Localization.Language.Translate(32097),
                    "16x16/report.png", "32x32/report.png");

                #region >> Totais de Compra
                // Totals reuses CrmSummaryViewModel with EDocumentType.PurchasesDocument, through
                // ShowView.
                mPurchaseReportsButton.Items.Add(CreateMenuButton("purchaseTotals", Utils.Localization.Language.Translate(38625), new CommandParameter(typeof(ViewModel.CrmSummaryViewModel)) { ExtraData = EDocumentType.PurchasesDocument },
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowView(a); }));
                #endregion

                #region >> Issued Purchases
                // Issued purchases uses IssuedPurchasesReport, but its key is
                // "purchaseIssuedSales".
                mPurchaseReportsButton.Items.Add(CreateMenuButton("purchaseIssuedSales", Utils.Localization.Language.Translate(30044), new CommandParameter(typeof(GC.Reports.Model.IssuedPurchasesReport)) { ExtraData = EDocumentType.PurchasesDocument },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Issued Purchases Details
                // DetailSalesReport is reused for purchases. Only ExtraData =
                // EDocumentType.PurchasesDocument separates this entry from the sales one.
                mPurchaseReportsButton.Items.Add(CreateMenuButton("purchaseIssuedSalesDetails", Utils.Localization.Language.Translate(30045), new CommandParameter(typeof(GC.Reports.Model.DetailSalesReport)) { ExtraData = EDocumentType.PurchasesDocument },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >>> Purchase Pending Report <<<

                mPurchaseReportsButton.Items.Add(CreateMenuButton("PurchasePendingConversionsReport", Utils.Localization.Language.Translate(38340), new CommandParameter(typeof(GC.Reports.PurchasePendingConversionsReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >>Purchase Order Details Pending Report <<
                mPurchaseReportsButton.Items.Add(CreateMenuButton("PurchaseDetailsPendingConversionReport", Utils.Localization.Language.Translate(40318), new CommandParameter(typeof(RalnoRa.GC.Reports.PurchaseDetailsPendingConversionReport)),
               "16x16/report_open.png", "32x32/report_open.png",
               a => { ShowReportView(a); }));
                #endregion

                #region >Purchase Issued Sales Tree Details<

                // The tree details report takes EDocumentType.PurchasesDocument here.
                mPurchaseReportsButton.Items.Add(CreateMenuButton("TreePurchaseIssuedSalesDetails", Utils.Localization.Language.Translate(39382), new CommandParameter(typeof(GC.Reports.Model.DetailSalesTreeReport)) { ExtraData = EDocumentType.PurchasesDocument },
                          "16x16/report_open.png", "32x32/report_open.png",
                          a => { ShowReportView(a); }));
                #endregion

                mPurchaseReportsButton.Items.Add(new RalnoRa.Framework.MenuItemSeparator());

                #region>> Totais de Compras
                // The purchase totals sub-split mirrors the sales one. Only by-entity and PLU pass
                // ExtraData explicitly.
                SplitMenuButton mTotalPurchasesReport = CreateSplitMenuButton("TotalPurchasesReports", Utils.Localization.Language.Translate(46239), "16x16/report.png", "32x32/report.png");


                #region >> POR ENTIDADE
                mTotalPurchasesReport.Items.Add(CreateMenuButton("TotalPurchasesByEntity", Utils.Localization.Language.Translate(32698), new CommandParameter(typeof(GC.Reports.Model.TotalPurchasesByEntityReport)) { ExtraData = EDocumentType.PurchasesDocument },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Totais Compras POR MÊS

                mTotalPurchasesReport.Items.Add(CreateMenuButton("TotalPurchasesPerMonth", Utils.Localization.Language.Translate(46242), new CommandParameter(typeof(GC.Reports.Model.TotalPurchasesPerMonthReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de Compra por Item (PLU)
                mTotalPurchasesReport.Items.Add(CreateMenuButton("TotalPurchasesPLU", Utils.Localization.Language.Translate(30051), new CommandParameter(typeof(GC.Reports.Model.TotalPurchasesPLUReport)) { ExtraData = EDocumentType.PurchasesDocument },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de compras Por Item/Fornecedor

                mTotalPurchasesReport.Items.Add(CreateMenuButton("TotalByItemAndSupplier", Utils.Localization.Language.Translate(46250), new CommandParameter(typeof(GC.Reports.Model.TotalByItemAndSupplierReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >>Totais de Compra por Ano\Mês

                mTotalPurchasesReport.Items.Add(CreateMenuButton("TotalPurchasesPerYearMonthReport", Utils.Localization.Language.Translate(46311), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.TotalPurchasesPerYearMonthReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region>> Totais Compra por item/mês

                mTotalPurchasesReport.Items.Add(CreateMenuButton("TotalPurchasesItemsPerMonthReport", Utils.Localization.Language.Translate(46269), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.TotalPurchasesItemsPerMonthReport)),
                   "16x16/report_open.png", "32x32/report_open.png",
                   a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de Compra por Fornecedor/mês

                mTotalPurchasesReport.Items.Add(CreateMenuButton("TotalSupplierPerMonthReport", Utils.Localization.Language.Translate(46317), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.TotalSupplierPerMonthReport)),
                   "16x16/report_open.png", "32x32/report_open.png",
                   a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de Compra POR DIA
                mTotalPurchasesReport.Items.Add(CreateMenuButton("TotalPurchasesPerDay", Utils.Localization.Language.Translate(30046), new CommandParameter(typeof(GC.Reports.Model.TotalPurchasesPerDayReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region>> Totais de Compras por Grupo
                mTotalPurchasesReport.Items.Add(CreateMenuButton("TotalPurchasesByGroup", Utils.Localization.Language.Translate(46240), new CommandParameter(typeof(GC.Reports.Model.TotalPurchasesByGroupReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
                #endregion

                // The totals sub-split goes after the first separator, and the comparison
                // sub-split after the second.
                mPurchaseReportsButton.Items.Add(mTotalPurchasesReport);
                #endregion

                mPurchaseReportsButton.Items.Add(new RalnoRa.Framework.MenuItemSeparator());

                #region Comparison Purchase Reports
                // The purchase comparison sub-split reuses the sales comparison caption.
                SplitMenuButton mComparisonPurchasesPer = CreateSplitMenuButton("comparisonPurchaseReports", Utils.Localization.Language.Translate(42194),
               "16x16/report.png", "32x32/report.png");


                #region >> Totais de Compra Mensal Por Entidade
                mComparisonPurchasesPer.Items.Add(CreateMenuButton("TotalMonthlyByEntityPurchasesReport", Utils.Localization.Language.Translate(46212), new CommandParameter(typeof(GC.Reports.Reports.TotalMonthlyByEntityPurchasesReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de Compra Anual por Entidade
                mComparisonPurchasesPer.Items.Add(CreateMenuButton("TotalYearlyByEntityPurchasesReport", Utils.Localization.Language.Translate(46256), new CommandParameter(typeof(GC.Reports.Reports.TotalYearlyByEntityPurchaseReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de Compra Mensal POR ITEM
                mComparisonPurchasesPer.Items.Add(CreateMenuButton("TotalMonthlyByItemPurchasesReport", Utils.Localization.Language.Translate(46211), new CommandParameter(typeof(GC.Reports.Reports.TotalMonthlyByItemPurchaseReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de Compra Anual POR ITEM
                mComparisonPurchasesPer.Items.Add(CreateMenuButton("TotalYearlyByItemPurchasesReport", Utils.Localization.Language.Translate(46214), new CommandParameter(typeof(GC.Reports.Reports.TotalYearlyByItemPurchaseReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de Compra Mensal POR FAMILIA
                mComparisonPurchasesPer.Items.Add(CreateMenuButton("TotalMonthlyByFamilyPurchasesReport", Utils.Localization.Language.Translate(46220), new CommandParameter(typeof(GC.Reports.Reports.TotalMonthlyByFamilyPurchaseReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                #endregion

                #region >> Totais de Compra Anual POR FAMILIA
                mComparisonPurchasesPer.Items.Add(CreateMenuButton("TotalYearlyByFamilyPurchasesReport", Utils.Localization.Language.Translate(46221), new CommandParameter(typeof(GC.Reports.Reports.TotalYearlyByFamilyPurchaseReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

                mPurchaseReportsButton.Items.Add(mComparisonPurchasesPer);
                #endregion
                #endregion

                // The purchase reports split button comes second in the reports group, when it
                // exists.
                mReportsGroup.Items.Add(mPurchaseReportsButton);
            }
            #endregion

            #region > Stock Reports

            // Stock reports need the stock documents module, the same one that gates the stock
            // documents page.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_StocksDocuments))
            {
                SplitMenuButton mStockReportsButton = CreateSplitMenuButton("StockReportsGroup", Utils.Localization.Language.Translate(32130),
                    "16x16/report.png", "32x32/report.png");
                //Current Stock
                mStockReportsButton.Items.Add(CreateMenuButton("CurrentStock", Utils.Localization.Language.Translate(30070), new CommandParameter(typeof(GC.Reports.Model.CurrentStockReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

                //Issued Stocks
                mStockReportsButton.Items.Add(CreateMenuButton("stockIssuedSales", Utils.Localization.Language.Translate(30044), new CommandParameter(typeof(GC.Reports.Model.IssuedStocksReport)) { ExtraData = EDocumentType.StocksDocument },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

                //Issued Stocks Details
                mStockReportsButton.Items.Add(CreateMenuButton("stockIssuedSalesDetails", Utils.Localization.Language.Translate(30045), new CommandParameter(typeof(GC.Reports.Model.DetailSalesReport)) { ExtraData = EDocumentType.StocksDocument },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

                //Global Existence
                mStockReportsButton.Items.Add(CreateMenuButton("InventoryGlobalExistence", Utils.Localization.Language.Translate(32127), new CommandParameter(typeof(GC.Reports.Model.InventoryGlobalExistenceReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

                //Existencia por armazém
                mStockReportsButton.Items.Add(CreateMenuButton("InventoryByWarehouseExistence", Utils.Localization.Language.Translate(32129), new CommandParameter(typeof(GC.Reports.Model.InventoryByWarehouseExistenceReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

                //Movimentação Artigos
                mStockReportsButton.Items.Add(CreateMenuButton("ItemMovementReport", Utils.Localization.Language.Translate(32183), new CommandParameter(typeof(GC.Reports.Model.ItemMovementReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

                //Movimentação Global Artigos
                mStockReportsButton.Items.Add(CreateMenuButton("ItemMovementGlobalReport", Utils.Localization.Language.Translate(40317), new CommandParameter(typeof(GC.Reports.Model.ItemMovementGlobalReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

                // Consignment stock and cost sheet reports are always listed when stock reports
                // exist.
                mStockReportsButton.Items.Add(CreateMenuButton("ItemConsignmentStockReport", Utils.Localization.Language.Translate(42005), new CommandParameter(typeof(RalnoRa.GC.Reports.ItemConsignmentStockReport)),
                   "16x16/report_open.png", "32x32/report_open.png",
                   a => { ShowReportView(a); }));

                mStockReportsButton.Items.Add(CreateMenuButton("SheetCostPriceReport", Utils.Localization.Language.Translate(46929), new CommandParameter(typeof(RalnoRa.GC.Reports.SheetCostPriceReport)),
                  "16x16/report_open.png", "32x32/report_open.png",
                  a => { ShowReportView(a); }));

                // Each optional block below opens with its own separator, so every active module's
                // reports form a separated cluster. With the batches and attributes modules
                // active, two separators appear, one before each cluster.
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Batches))
                {
                    //Movimento de lote
                    mStockReportsButton.Items.Add(new RalnoRa.Framework.MenuItemSeparator());

                    mStockReportsButton.Items.Add(
                        CreateMenuButton("ItemBatchReport",
                                        Utils.Localization.Language.Translate(39628),
                                        new CommandParameter(typeof(GC.Reports.Model.ItemBatchReport)),
                                        "16x16/report_open.png",
                                        "32x32/report_open.png",
                        a => { ShowReportView(a); }));



                    //Traseabilidade de lote
                    mStockReportsButton.Items.Add(CreateMenuButton("ItemTraceabilityReport", Utils.Localization.Language.Translate(39629), new CommandParameter(typeof(GC.Reports.Model.ItemTraceabilityReport)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));

                    //Mapa de stock de lotes

                    mStockReportsButton.Items.Add(CreateMenuButton("BatchStockMapReport", Utils.Localization.Language.Translate(42006), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.BatchStockMapReport)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));
                   


                    // BatchStockMapReportNew is listed in addition to BatchStockMapReport, not in
                    // place of it.
                    mStockReportsButton.Items.Add(CreateMenuButton("BatchStockMapReportNew", Utils.Localization.Language.Translate(42007), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.BatchStockMapReportNew)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));
                }

                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_SerialNumber))
                {
                    //Mapa de stock de numero de serie

                    mStockReportsButton.Items.Add(new RalnoRa.Framework.MenuItemSeparator());

                    // The explicit new Action<Framework.CommandParameter>(...) wrapper is
                    // equivalent to the shorter lambdas used elsewhere: both call ShowReportView
                    // with the clicked button's parameter.
                    mStockReportsButton.Items.Add(
                        CreateMenuButton("ItemSerialNumberReport"
                                          , Utils.Localization.Language.Translate(39627)
                                          , new CommandParameter(typeof(GC.Reports.Model.ItemSerialNumberReport))
                                          , "16x16/report_open.png"
                                          , "32x32/report_open.png"
                                          , new Action<Framework.CommandParameter>((param) =>
                                          {
                                              ShowReportView(param);

                                          })
                                         )
                        );

                    //Traseabilidade de numero de serie
                    mStockReportsButton.Items.Add(
                        CreateMenuButton("ItemSerialNumberTraceabilityReport"
                                          , Utils.Localization.Language.Translate(39624)
                                          , new CommandParameter(typeof(GC.Reports.Model.ItemSerialNumberTraceabilityReport))
                                          , "16x16/report_open.png"
                                          , "32x32/report_open.png"
                                          , new Action<Framework.CommandParameter>((param) =>
                                          {
                                              ShowReportView(param);
                                          })
                                         )
                        );

                    mStockReportsButton.Items.Add(CreateMenuButton("ItemSerialNumberMapReport", Utils.Localization.Language.Translate(42008), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.ItemSerialNumberMapReport)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));
                }

                // The advanced batches and serial numbers module adds its own separated cluster of
                // two reports.
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_AdvancedBatchesAndSerialNumbers))
                {
                    mStockReportsButton.Items.Add(new RalnoRa.Framework.MenuItemSeparator());
                    mStockReportsButton.Items.Add(CreateMenuButton("ItemIssueTraceabilityReport", Utils.Localization.Language.Translate(46621), new CommandParameter(typeof(GC.Reports.Reports.ItemIssueTraceabilityReport)),
                      "16x16/report_open.png", "32x32/report_open.png",
                      a => { ShowReportView(a); }));
                    // ExtraData carries a Func delegate built from NewItemIssueStockMapReport.
                    // Creating the Func does not call that method, so no report object is created
                    // while the menu is built.
                    mStockReportsButton.Items.Add(CreateMenuButton("ItemIssueStockMapReportNew", Utils.Localization.Language.Translate(46622), new CommandParameter(typeof(GC.Reports.Reports.ItemIssueStockMapReportNew)) { ExtraData = new Func<RalnoRa.GC.Reports.Model.ReportBase>(NewItemIssueStockMapReport) },
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));
                }
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Attributes))
                {
                    mStockReportsButton.Items.Add(new RalnoRa.Framework.MenuItemSeparator());
                    // The attribute search button is built with a CommandParameter naming
                    // AttributeSearchViewModel, but its handler ignores that parameter.
                    mStockReportsButton.Items.Add(CreateMenuButton("AttributeSearch", Utils.Localization.Language.Translate(39657), new CommandParameter(typeof(RalnoRa.ViewModel.AttributeSearchViewModel)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a =>
                        {
                            // The event is raised only when it has subscribers. Each click builds
                            // a fresh RequestAttributeSearchEventArgs holding a new
                            // AttributeSearchViewModel, so handlers never share a view model
                            // between clicks.
                            if (RequestAttributeSearchEvent != null)
                            {
                                Business.RequestAttributeSearchEventArgs args = new Business.RequestAttributeSearchEventArgs();
                                args.ViewModel = new RalnoRa.ViewModel.AttributeSearchViewModel();
                                // this is passed as the sender, and args already carries the view
                                // model when the handlers run.
                                RequestAttributeSearchEvent(this, args);
                            }

                        }));
                }

                // Production order reports sit in their own split button, behind a separator, at
                // the end of the stock reports.
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Production))
                {
                    mStockReportsButton.Items.Add(new RalnoRa.Framework.MenuItemSeparator());
                    SplitMenuButton mProductionOrderReportsButton = CreateSplitMenuButton("ProductionOrderReportsGroup", Utils.Localization.Language.Translate(42195),
                        "16x16/report.png", "32x32/report.png");
                    mProductionOrderReportsButton.Items.Add(CreateMenuButton("ProductionOrderReport", Utils.Localization.Language.Translate(39786), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.ProductionOrderReport)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));
                    mProductionOrderReportsButton.Items.Add(CreateMenuButton("ProductionOrderDetailReport", Utils.Localization.Language.Translate(39787), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.ProductionOrderDetailReport)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));
                    mProductionOrderReportsButton.Items.Add(CreateMenuButton("ProductionOrderNEDetailReport", Utils.Localization.Language.Translate(42009), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.ProductionOrderNEDetailReport)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));
                    mProductionOrderReportsButton.Items.Add(CreateMenuButton("ProductionOrderNEDetailDeliveryReport", Utils.Localization.Language.Translate(42196), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.ProductionOrderNEDetailDeliveryReport)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));
                    mStockReportsButton.Items.Add(mProductionOrderReportsButton);
                }

                // The stock reports split button is the third entry in the reports group, when it
                // exists.
                mReportsGroup.Items.Add(mStockReportsButton);
            }
            #endregion

            #region > Customers Reports
            // Customer reports are built unconditionally and cover checking accounts, balances,
            // receipts, points and pending listings.
            SplitMenuButton mCustomerReportsButton = CreateSplitMenuButton("CustomerReportsGroup", Utils.Localization.Language.Translate(30056),
                "16x16/report.png", "32x32/report.png");

            #region >Customer Check

            //Customer check
            mCustomerReportsButton.Items.Add(CreateMenuButton("CustomerCheckingAccount", Utils.Localization.Language.Translate(30027), new CommandParameter(typeof(GC.Reports.Model.CustomerAccountReport)),
                "16x16/account_book-customer.png", "32x32/account_book-customer.png",
                a => { ShowReportView(a); }));
            #endregion

            #region > Customers Check Global

            // The global checking account report comes from RalnoRa.GC.Reports rather than its
            // Model namespace.
            mCustomerReportsButton.Items.Add(CreateMenuButton("CustomerCheckingAccountGlobal", Utils.Localization.Language.Translate(32234), new CommandParameter(typeof(GC.Reports.CustomerAccountGlobalReport)),
                "16x16/account_book-customer.png", "32x32/account_book-customer.png",
                a => { ShowReportView(a); }));
            #endregion

            //Age balance
            mCustomerReportsButton.Items.Add(CreateMenuButton("AgeBalances", Utils.Localization.Language.Translate(30061), new CommandParameter(typeof(GC.Reports.Model.CustomerAgeBalanceReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Customer Due Documents
            mCustomerReportsButton.Items.Add(CreateMenuButton("CustomerDueDocumentsReport", Utils.Localization.Language.Translate(30062), new CommandParameter(typeof(GC.Reports.Model.CustomerDueDocumentsReport)),
                "16x16/account_book-warn.png", "32x32/account_book-warn.png",
                a => { ShowReportView(a); }));

            //Total of customer holding taxes
            mCustomerReportsButton.Items.Add(CreateMenuButton("TotalCustomerHoldingTaxes", Utils.Localization.Language.Translate(30060), new CommandParameter(typeof(GC.Reports.Model.TotalCustomerHoldingTaxesReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Mailing
            mCustomerReportsButton.Items.Add(CreateMenuButton("Mailling", Utils.Localization.Language.Translate(32699), new CommandParameter(typeof(ViewModel.CustomerMailingViewModel)),
                "16x16/bill_mail_to_customer.png", "32x32/bill_mail_to_customer.png",
                a => { ShowView(a); }));
            //Issued receipts
            mCustomerReportsButton.Items.Add(CreateMenuButton("IssuedReceipts", Utils.Localization.Language.Translate(32209), new CommandParameter(typeof(GC.Reports.IssuedReceiptsReport)) { ExtraData = EDocumentType.ReceiptsDocument },
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Issued receipts details
            mCustomerReportsButton.Items.Add(CreateMenuButton("IssuedReceiptsDetails", Utils.Localization.Language.Translate(32211), new CommandParameter(typeof(GC.Reports.DetailReceiptsReport)) { ExtraData = EDocumentType.ReceiptsDocument },
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            // The bank receipts report is listed only for country codes 34 and 351, matching the
            // bank receipt buttons on the sales documents page.
            if (Utils.SolroMex.ClientCountryCode == 34 || Utils.SolroMex.ClientCountryCode == 351)
            {
                mCustomerReportsButton.Items.Add(CreateMenuButton("BankReceiptsReport", Utils.Localization.Language.Translate(36354), new CommandParameter(typeof(GC.Reports.BankReceiptsReport)) { ExtraData = EDocumentType.ReceiptsDocument },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            }

            //Fidelization Points Ledger

            mCustomerReportsButton.Items.Add(CreateMenuButton("EntityPointsLedger", Utils.Localization.Language.Translate(36873), new CommandParameter(typeof(GC.Reports.Model.EntityPointsLedger)) { ExtraData = EDocumentType.ReceiptsDocument },
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));


            #region > Customers with Available Points Report

            // The points ledger and the available-points report both pass
            // EDocumentType.ReceiptsDocument, as the receipt reports above do.
            mCustomerReportsButton.Items.Add(CreateMenuButton("CustomersPointsReport", Utils.Localization.Language.Translate(46971), new CommandParameter(typeof(GC.Reports.Model.CustomersPointsReport)) { ExtraData = EDocumentType.ReceiptsDocument },
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));

            #endregion

            // The pending listing, the canceled-documents listing and the opening balance report
            // carry no ExtraData.
            mCustomerReportsButton.Items.Add(CreateMenuButton("ListingPending", Utils.Localization.Language.Translate(37262), new CommandParameter(typeof(GC.Reports.Model.ListingPendingReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            #region Customers with Canceled Documents Report

            mCustomerReportsButton.Items.Add(CreateMenuButton("ListingCustomersWithCanceledDocuments", Utils.Localization.Language.Translate(37818), new CommandParameter(typeof(GC.Reports.CustomersWithCanceledDocuments)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            #endregion

            #region Saldo Abertura Report

            mCustomerReportsButton.Items.Add(CreateMenuButton("ManualCheckingAccountReport", Utils.Localization.Language.Translate(38774), new CommandParameter(typeof(GC.Reports.Model.ManualCheckingAccountReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            #endregion

            #region >MbReferences Report
            // The payment-reference report is listed only with the electronic payment services
            // module.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Electronic_Payment_Services))
            {            
                    mCustomerReportsButton.Items.Add(CreateMenuButton("MBReferencesReport", Utils.Localization.Language.Translate(42197), new CommandParameter(typeof(GC.Reports.Reports.MBReferencesReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            }
            #endregion

            #region > Receipt listing by entities Report

            // MasterReport is used as the report type for the receipts-by-entities listing. A
            // different report type backs the receipts-by-entity entry that follows.
            mCustomerReportsButton.Items.Add(CreateMenuButton("ReceiptsByEntitiesMasterReport", Utils.Localization.Language.Translate(45838), new CommandParameter(typeof(GC.Reports.Model.MasterReport)),
                 "16x16/report_open.png", "32x32/report_open.png",
                 a => { ShowReportView(a); }));

            #endregion

            #region > Receipts report 

            mCustomerReportsButton.Items.Add(CreateMenuButton("ReceiptsbyEntityReport", Utils.Localization.Language.Translate(45840), new CommandParameter(typeof(GC.Reports.Reports.ReceiptsbyEntityReport)),
                 "16x16/report_open.png", "32x32/report_open.png",
                 a => { ShowReportView(a); }));

            #endregion

            // The customer reports split button is added to the reports group after any stock
            // reports.
            mReportsGroup.Items.Add(mCustomerReportsButton);
            #endregion

            #region >> Accountancy Reports

            // Accountancy reports are always built. One entry in them depends on an attached
            // debugger.
            SplitMenuButton mAccountancyReportsButton = CreateSplitMenuButton("AccountancyReportsGroup", Utils.Localization.Language.Translate(20066),
                "16x16/report.png", "32x32/report.png");

            //Balance Sheet
            mAccountancyReportsButton.Items.Add(CreateMenuButton("BalanceSheet", Utils.Localization.Language.Translate(30069), new CommandParameter(typeof(GC.Reports.Model.CustomerBalanceSheetReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Global Check
            mAccountancyReportsButton.Items.Add(CreateMenuButton("AccountancyByNone", Utils.Localization.Language.Translate(32700), new CommandParameter(typeof(GC.Reports.Model.GlobalAccountancyReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //VATByPeriod
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // This debug-only entry passes the string "PeriodicIvaDeclarationDialog" to
                // ShowGenericDialog instead of a report type.
                mAccountancyReportsButton.Items.Add(CreateMenuButton("AccountancyByPeriod", Utils.Localization.Language.Translate(42198), new CommandParameter("PeriodicIvaDeclarationDialog"),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowGenericDialog(a); }));
            }

            //By Days
            mAccountancyReportsButton.Items.Add(CreateMenuButton("AccountancyByDay", Utils.Localization.Language.Translate(32701), new CommandParameter(typeof(GC.Reports.Model.AccountancyByDayReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //By Items Group
            mAccountancyReportsButton.Items.Add(CreateMenuButton("AccountancyByItemGroup", Utils.Localization.Language.Translate(32702), new CommandParameter(typeof(GC.Reports.Model.AccountancyByItemGroupReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //By Document Serie
            mAccountancyReportsButton.Items.Add(CreateMenuButton("AccountancyByDocumentSerie", Utils.Localization.Language.Translate(32703), new CommandParameter(typeof(GC.Reports.Model.AccountancyByDocumentSerieReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //CustomerSummaryMap
            mAccountancyReportsButton.Items.Add(CreateMenuButton("CustomerSummaryMap", Utils.Localization.Language.Translate(38499), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.SummaryMapReport)) { ExtraData = RalnoRa.Utils.EntityBaseType.Customer },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

            //SupplierSummaryMap
            mAccountancyReportsButton.Items.Add(CreateMenuButton("SupplierSummaryMap", Utils.Localization.Language.Translate(38500), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.SummaryMapReport)) { ExtraData = RalnoRa.Utils.EntityBaseType.Supplier },
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            // The accountancy split button follows the customer reports in the reports group.
            mReportsGroup.Items.Add(mAccountancyReportsButton);
            #endregion

            #region > Others
            // The other reports split button gathers everything not placed elsewhere, and it ends
            // with a separator and a nested point-of-sale split button.
            SplitMenuButton mOtherReportsButton = CreateSplitMenuButton("OtherReportsGroup", Utils.Localization.Language.Translate(30063),
                "16x16/report.png", "32x32/report.png");

            //Average Consumption
            mOtherReportsButton.Items.Add(CreateMenuButton("AverageConsumptionByHead", Utils.Localization.Language.Translate(30066), new CommandParameter(typeof(GC.Reports.Model.AverageConsumptionByHeadReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Employee Check
            mOtherReportsButton.Items.Add(CreateMenuButton("EmployeeChecking", Utils.Localization.Language.Translate(30068), new CommandParameter(typeof(GC.Reports.Model.EmployeeCheckingReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Customer Sales
            mOtherReportsButton.Items.Add(CreateMenuButton("CustomerSales", Utils.Localization.Language.Translate(30059), new CommandParameter(typeof(GC.Reports.Model.CustomerSalesReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            // String == in C# is an ordinal comparison, so this entry appears only when ClientVat
            // is exactly that nine-character string.
            if (Utils.SolroMex.ClientVat == "500000000")
                mOtherReportsButton.Items.Add(CreateMenuButton("UnitSalesByCustomer", Utils.Localization.Language.Translate(32704), new CommandParameter(typeof(GC.Reports.Model.UnitSalesByCustomerReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

            // The AT pending report is listed only when the client country code is 351.
            if (Utils.SolroMex.ClientCountryCode == 351)
                mOtherReportsButton.Items.Add(CreateMenuButton("AtPendingShipmentNotes", Utils.Localization.Language.Translate(32705), new CommandParameter(typeof(GC.Reports.Model.ATPendingReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

            //Commission Report
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Commissions))
            {
                // Four commission reports appear together only when the commissions module is
                // active.
                mOtherReportsButton.Items.Add(CreateMenuButton("TotalUsersCommissionReport", Utils.Localization.Language.Translate(31847), new CommandParameter(typeof(GC.Reports.Model.TotalUsersCommissionReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                mOtherReportsButton.Items.Add(CreateMenuButton("DetailedCommissionReport", Utils.Localization.Language.Translate(31834), new CommandParameter(typeof(GC.Reports.Model.DetailedCommissionReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                mOtherReportsButton.Items.Add(CreateMenuButton("TotalCommissionByPaymentData", Utils.Localization.Language.Translate(39163), new CommandParameter(typeof(GC.Reports.Model.TotalCommissionByPaymentReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                mOtherReportsButton.Items.Add(CreateMenuButton("TotalCommissionByDocumentPaymentData", Utils.Localization.Language.Translate(42010), new CommandParameter(typeof(GC.Reports.Model.TotalCommissionByDocumentPaymentReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            }

            //Customer Abc Curve
            mOtherReportsButton.Items.Add(CreateMenuButton("AbcCurveCustomer", Utils.Localization.Language.Translate(35332), new CommandParameter(typeof(GC.Reports.Model.AbcCurveCustomerReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Supplier Abc Curve
            mOtherReportsButton.Items.Add(CreateMenuButton("AbcCurveSupplier", Utils.Localization.Language.Translate(46300), new CommandParameter(typeof(GC.Reports.Model.AbcCurveSupplierReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Item Abc Curve
            mOtherReportsButton.Items.Add(CreateMenuButton("AbcCurveItem", Utils.Localization.Language.Translate(38898), new CommandParameter(typeof(GC.Reports.Model.AbcCurveItemReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Appointments By Entitys
            mOtherReportsButton.Items.Add(CreateMenuButton("AppointmentsByEntities", Utils.Localization.Language.Translate(37347), new CommandParameter(typeof(GC.Reports.Model.AppointmentsByEntitiesReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Items with tax changed
            mOtherReportsButton.Items.Add(CreateMenuButton("ItemsWithChangedTaxReport", Utils.Localization.Language.Translate(46263), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.ItemsWithChangedTaxReport)) { ExtraData = new Func<RalnoRa.GC.Reports.Model.ReportBase>(NewItemTaxChangedReport) },
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            mOtherReportsButton.Items.Add(CreateMenuButton("XDFreeIssuedSalesReport", Utils.Localization.Language.Translate(38005), new CommandParameter(typeof(GC.Reports.Model.XDFreeIssuedSalesReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            mOtherReportsButton.Items.Add(CreateMenuButton("XDFreeDetailSalesReport", Utils.Localization.Language.Translate(38006), new CommandParameter(typeof(GC.Reports.Model.XDFreeDetailSalesReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Covenants Agreement
            mOtherReportsButton.Items.Add(CreateMenuButton("CovenantsAgreementReport", Utils.Localization.Language.Translate(38343), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.CovenantsAgreementReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            //Global Payment Details Report
            mOtherReportsButton.Items.Add(CreateMenuButton("GlobalPaymentDetailsReport", Utils.Localization.Language.Translate(38178), new CommandParameter(typeof(GC.Reports.Model.GlobalPaymentDetailsReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            mOtherReportsButton.Items.Add(CreateMenuButton("EntityContactsReport", Utils.Localization.Language.Translate(42011), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.EntityContactsReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            mOtherReportsButton.Items.Add(CreateMenuButton("ManualCashierReport", Utils.Localization.Language.Translate(42012), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.ManualCashierReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            #region > GDPR Reports
            // GDPR log reports need the outer logs module and then their own log-management
            // module, so each one needs two active modules.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Logs_GDPR))
            {
                if (Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.XDGC_Log_Function_Management))
                {
                    mOtherReportsButton.Items.Add(CreateMenuButton("FunctionLogReport", Utils.Localization.Language.Translate(42013), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.FunctionLogReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                }
                if (Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.XDGC_Log_Database_DataOperation_Management))
                {
                    mOtherReportsButton.Items.Add(CreateMenuButton("dataOpearationReport", Utils.Localization.Language.Translate(42014), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.DataOperationLogReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                }
                if (Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.XDGC_Log_Export_Management))
                {
                    mOtherReportsButton.Items.Add(CreateMenuButton("dataExportLogReport", Utils.Localization.Language.Translate(42015), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.ExportLogReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
                }
            }
            #endregion
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_ContractItemsModule))
            {

                // Both contract item reports pass EDocumentType.PostingUnknown as ExtraData.
                mOtherReportsButton.Items.Add(CreateMenuButton("ItemContractByEntityReport", Utils.Localization.Language.Translate(37515), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.ItemContractSalesReport)) { ExtraData = RalnoRa.Entities.EDocumentType.PostingUnknown },
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
                mOtherReportsButton.Items.Add(CreateMenuButton("ItemContractDetailSalesReport", Utils.Localization.Language.Translate(40020), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.ItemContractDetailSalesReport)) { ExtraData = RalnoRa.Entities.EDocumentType.PostingUnknown },
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));

            }

            // Vouchers uses the literal caption "Vouchers" and is always listed.
            mOtherReportsButton.Items.Add(CreateMenuButton("VoucherReport", "Vouchers", new CommandParameter(typeof(RalnoRa.GC.Reports.Model.VoucherReport)) { ExtraData = RalnoRa.Entities.EDocumentType.PostingUnknown },
                "16x16/report_open.png", "32x32/report_open.png",
             a => { ShowReportView(a); }));

            mOtherReportsButton.Items.Add(CreateMenuButton("ItemsRelatedsReport", Utils.Localization.Language.Translate(42016), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.ItemsRelatedsReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

            #region > Item Extra Description Report

            mOtherReportsButton.Items.Add(CreateMenuButton("ExtraDescriptionReport", Utils.Localization.Language.Translate(40690), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.ExtraDescriptionReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));

            #endregion

            #region> Bunker's List Files
            mOtherReportsButton.Items.Add(CreateMenuButton("BunkerFiles", Utils.Localization.Language.Translate(45682), new CommandParameter(typeof(RalnoRa.GC.Reports.BunkerContentReport)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region Item Audit Report
            // The audit report depends on an advanced flag read through
            // FlagSettingsManager.HasFlag, not on a licence module.
            if (Business.FlagSettingsManager.HasFlag(Entities.AdvancedFlags.XDGC_Report_Grid_Audit))
            {
                mOtherReportsButton.Items.Add(CreateMenuButton("ItemTransactionAuditReport", Utils.Localization.Language.Translate(45681), new CommandParameter(typeof(RalnoRa.GC.Reports.ItemTransactionAuditReport)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));
            }
            #endregion

            #region Item Cost Price History Report

            mOtherReportsButton.Items.Add(CreateMenuButton("ItemCostPriceChanges", Utils.Localization.Language.Translate(45723), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.ItemCostChangesReport)),
                        "16x16/report_open.png", "32x32/report_open.png",
                        a => { ShowReportView(a); }));
            #endregion

            #region Item Attribute Listing

            mOtherReportsButton.Items.Add(CreateMenuButton("AttributeListingReport", Utils.Localization.Language.Translate(46371), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.AttributeListingReport)),
                       "16x16/report_open.png", "32x32/report_open.png",
                       a => { ShowReportView(a); }));
            #endregion

            #region > Bar Code List Report
            mOtherReportsButton.Items.Add(CreateMenuButton("BarCodeListing", Utils.Localization.Language.Translate(46995), new CommandParameter(typeof(RalnoRa.GC.Reports.Model.BarCodeListing)),
                    "16x16/report_open.png", "32x32/report_open.png",
                    a => { ShowReportView(a); }));
            #endregion

            #region Entity Communication Log

            mOtherReportsButton.Items.Add(CreateMenuButton("EntityCommunicationLogReport", Utils.Localization.Language.Translate(47198), new CommandParameter(typeof(RalnoRa.GC.Reports.Reports.EntityCommunicationLogReport)),
                       "16x16/report_open.png", "32x32/report_open.png",
                       a => { ShowReportView(a); }));
            #endregion

            // For country code 351, a series-communication report is added with a literal caption.
            if (Utils.SolroMex.ClientCountryCode == 351)
            {
                mOtherReportsButton.Items.Add(CreateMenuButton("ConsultCommunicationSeriesReport", "Comunicação de Séries", new CommandParameter(typeof(GC.Reports.Model.ConsultCommunicationSeriesReport)),
                "16x16/report_open.png", "32x32/report_open.png",
                a => { ShowReportView(a); }));
            }
            #region XD Retail Report

            // The point-of-sale split button uses a literal caption and has no action of its own.
            SplitMenuButton mPointOfSaleReportsButton = CreateSplitMenuButton("PointOfSaleReport", "XD Retail", "16x16/report.png", "32x32/report.png");

            //Daily Sales Summary
            mPointOfSaleReportsButton.Items.Add(CreateMenuButton("ConsultDaySaleReport", Utils.Localization.Language.Translate(2049), new CommandParameter("ConsultDaySaleReport")
                , "16x16/report_open.png", "32x32/report_open.png", ShowXDRetailReportView));

            mPointOfSaleReportsButton.Items.Add(CreateMenuButton("ShopSalesReport", Utils.Localization.Language.Translate(38924), new CommandParameter("ShopSalesReport")
                , "16x16/report_open.png", "32x32/report_open.png", ShowXDRetailReportView));

            //Terminal Sales
            mPointOfSaleReportsButton.Items.Add(CreateMenuButton("TerminalSaleReport", Utils.Localization.Language.Translate(38401), new CommandParameter("TerminalSaleReport")
                , "16x16/report_open.png", "32x32/report_open.png", ShowXDRetailReportView));

            #region > Cashier Closing Conference Report

            mPointOfSaleReportsButton.Items.Add(CreateMenuButton("CashierClosingConferenceReport", Utils.Localization.Language.Translate(47040), new CommandParameter(typeof(RalnoRa.GC.Reports.CashierClosingConferenceReport))
                , "16x16/report_open.png", "32x32/report_open.png", ShowReportView));

            #endregion

            #region > Cashier Declaration Correction
            mPointOfSaleReportsButton.Items.Add(CreateMenuButton("CashierDeclarationCorrection", Utils.Localization.Language.Translate(46953), new CommandParameter(typeof(RalnoRa.GC.Reports.CashierDeclarationCorrectionReport))
                , "16x16/report_open.png", "32x32/report_open.png", ShowReportView));
            #endregion
            // This separator is a Framework.MenuSeparator, a different type from the
            // RalnoRa.Framework.MenuItemSeparator used in the other split buttons.
            mOtherReportsButton.Items.Add(new Framework.MenuSeparator());

            mOtherReportsButton.Items.Add(mPointOfSaleReportsButton);
            #endregion

            // The other reports split button is the last entry in the reports group.
            mReportsGroup.Items.Add(mOtherReportsButton);
            #endregion

            // The system reports group goes first in the reports page.
            mSystemReports.Items.Add(mReportsGroup);

            #endregion

            // BuildDynamicReportsMenus must fill _dynamicReportsGroup before it is read. The same
            // module check gates the dynamic charts and pivot reports later on.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_DynamicReports))
            {
                BuildDynamicReportsMenus();
                mSystemReports.Items.Add(_dynamicReportsGroup);
            }

            #region Grafhics

            // The charts group always lists seven chart reports shown through ShowChartView.
            MenuGroup mCharts = new MenuGroup("Charts", Utils.Localization.Language.Translate(32706));

            mCharts.Items.Add(CreateMenuButton("totalSalesByMonth", Utils.Localization.Language.Translate(32707), new CommandParameter(typeof(GC.Reports.ChartReports.TotalSalesByMonthChartReport)), "charts/Bar.png",
                "charts/Bar.png", ShowChartView));

            mCharts.Items.Add(CreateMenuButton("totalSalesByYear", Utils.Localization.Language.Translate(32708), new CommandParameter(typeof(GC.Reports.ChartReports.TotalSalesByYearChartReport)), "charts/Bar.png",
                "charts/Bar.png", ShowChartView));

            mCharts.Items.Add(CreateMenuButton("totalSalesByFamily", Utils.Localization.Language.Translate(32709), new CommandParameter(typeof(GC.Reports.ChartReports.TotalSalesByFamilyChartReport)), "charts/Pie.png",
                "charts/Pie.png", ShowChartView));

            mCharts.Items.Add(CreateMenuButton("totalSalesBySalesman", Utils.Localization.Language.Translate(32710), new CommandParameter(typeof(GC.Reports.ChartReports.TotalSalesBySalesmanChartReport)), "charts/Bar.png",
                "charts/Bar.png", ShowChartView));

            // Top sales by customer/year and top customers debit use a pie image for the small
            // icon and a bar image for the large one.
            mCharts.Items.Add(CreateMenuButton("topSalesByCustomerYear", Utils.Localization.Language.Translate(35326), new CommandParameter(typeof(GC.Reports.ChartReports.TopSalesByCustomerYearChartReport)), "charts/Pie.png",
                "charts/Bar.png", ShowChartView));

            mCharts.Items.Add(CreateMenuButton("topCustomersDebit", Utils.Localization.Language.Translate(35327), new CommandParameter(typeof(GC.Reports.ChartReports.TopCustomersDebitChartReport)), "charts/Pie.png",
                "charts/Bar.png", ShowChartView));

            mCharts.Items.Add(CreateMenuButton("globalCustomerAgeBalance", Utils.Localization.Language.Translate(35329), new CommandParameter(typeof(GC.Reports.ChartReports.GlobalCustomerAgeBalanceChartReport)), "charts/Pie.png",
                "charts/Pie.png", ShowChartView));

            mSystemReports.Items.Add(mCharts);

            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_DynamicReports))
            {
                // BuildDynamicChartsMenu sets _dynamicChartsGroup, which is added right after the
                // fixed charts group.
                BuildDynamicChartsMenu();
                mSystemReports.Items.Add(_dynamicChartsGroup);
            }
            #endregion

            #region Maps

            MenuGroup mMaps = new MenuGroup("MapsGroup", Utils.Localization.Language.Translate(31334));

            // The map button uses a two-type CommandParameter, with MapControlViewModel over
            // EntityLocation, and goes through ShowMapControlView.
            mMaps.Items.Add(CreateMenuButton("customerMaps", Utils.Localization.Language.Translate(32711), new CommandParameter(typeof(MapControlViewModel), typeof(GC.Reports.MapControl.EntityLocation)), "16x16/world_map.png",
                "32x32/world_map.png", ShowMapControlView));

            mSystemReports.Items.Add(mMaps);
            #endregion

            #region > Excel
            // The spreadsheet group is added only when its module is active.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_XDSpreadSheet))
            {
                MenuGroup mExcelGroup = new MenuGroup("ExcelGroup", Utils.Localization.Language.Translate(32712));

                mExcelGroup.Items.Add(CreateMenuButton("ExcelReport", Utils.Localization.Language.Translate(32713), new CommandParameter(typeof(RalnoRa.ViewModel.SpreadSheetViewModel)), "16x16/Excel.png",
                    "32x32/Excel.png", ShowView));

                mSystemReports.Items.Add(mExcelGroup);
            }
            #endregion

            // BuildDynamicDashboard is called unconditionally, and _dynamicDashboardGroup is added
            // as the last group of the reports page.
            BuildDynamicDashboard();

            mSystemReports.Items.Add(_dynamicDashboardGroup);

            // The reports page follows the user-tasks page, or the scheduler page when the
            // user-tasks page is missing.
            _menu.Items.Add(mSystemReports);

            #endregion


            #region BI Menu
            // The pivot page needs the charts module. Its dynamic pivot group also needs the
            // dynamic reports module.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Charts))
            {
                // The local name UtilsGroup is declared again in the later Angola block. Each
                // declaration lives in its own if-block, so they are separate variables.
                MenuGroup UtilsGroup = new MenuGroup("biMenu", Utils.Localization.Language.Translate(32714));

                //Menu Reports
                MenuGroup mbiGroup = new MenuGroup("biReports", Utils.Localization.Language.Translate(32715));

                // Each pivot entry goes through ShowPivotView with its report type.
                mbiGroup.Items.Add(CreateMenuButton("CustomerSalesByMonth", Utils.Localization.Language.Translate(32716), new CommandParameter(typeof(GC.Reports.Model.CustomerSalesByMonthReport)),
                        "16x16/PivotGrid.png", "32x32/PivotGrid.png",
                        a => { ShowPivotView(a); }));

                mbiGroup.Items.Add(CreateMenuButton("ItemSalesByMonth", Utils.Localization.Language.Translate(32717), new CommandParameter(typeof(GC.Reports.Model.ItemGroupSalesByMonthReport)),
                    "16x16/PivotGrid.png", "32x32/PivotGrid.png",
                    a => { ShowPivotView(a); }));

                mbiGroup.Items.Add(CreateMenuButton("SalesBySalesman", Utils.Localization.Language.Translate(32718), new CommandParameter(typeof(GC.Reports.Model.SalesBySalesmanReport)),
                    "16x16/PivotGrid.png", "32x32/PivotGrid.png",
                    a => { ShowPivotView(a); }));
                mbiGroup.Items.Add(CreateMenuButton("ReceptorPivot", Utils.Localization.Language.Translate(45841), new CommandParameter(typeof(GC.Reports.Reports.ReceptorPivotReport)),
                   "16x16/PivotGrid.png", "32x32/PivotGrid.png",
                    a => { ShowPivotView(a); }));


                UtilsGroup.Items.Add(mbiGroup);


                //Menu Dynamic Reports
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_DynamicReports))
                {
                    // BuildDynamicPivotReportsMenus must fill _dynamicPivotReportsGroup before it
                    // is added.
                    BuildDynamicPivotReportsMenus();

                    UtilsGroup.Items.Add(_dynamicPivotReportsGroup);
                }


                _menu.Items.Add(UtilsGroup);
            }
            #endregion

            #region >> Addins

            MenuGroup mAddInGroup = new MenuGroup();

            // This assignment replaces the MenuGroup constructed just above with the keyed add-ins
            // page.
            mAddInGroup = new MenuGroup("AddinsMenu", Utils.Localization.Language.Translate(32735));

            // The add-ins page is placed in _menu empty, before the miscellaneous and system
            // pages. The same variable is passed to LoadAllPlugins at the end of the method.
            _menu.Items.Add(mAddInGroup);

            #endregion

            #region >>> Diverse <<<

            // BuildDiverseConfigGroup must run before _diverseConfigGroup is added as the first
            // group of the miscellaneous page.
            MenuGroup mDiverseGroup = new MenuGroup("DiverseMenu", Utils.Localization.Language.Translate(30005));
            BuildDiverseConfigGroup();
            mDiverseGroup.Items.Add(_diverseConfigGroup);

            #region Documents and Series
            // The group is added to the page before its buttons are added. This still gives the
            // right result because the buttons are added to the group object itself.
            MenuGroup mDocumentsAndSeries = new MenuGroup("DocumentAndSeriesGroup", Utils.Localization.Language.Translate(30089));
            mDiverseGroup.Items.Add(mDocumentsAndSeries);

            mDocumentsAndSeries.Items.Add(CreateMenuButton("Documents", Utils.Localization.Language.Translate(30090), new CommandParameter(typeof(EntityListViewModel), typeof(XConfigDocumentsTypesViewModel)), "16x16/documents.png", "32x32/documents.png", ShowView));
            mDocumentsAndSeries.Items.Add(CreateMenuButton("Series", Utils.Localization.Language.Translate(30091), new CommandParameter(typeof(EntityListViewModel), typeof(XConfigDocumentsSeriesViewModel)), "16x16/document_flat-link.png", "32x32/document_flat-link.png", ShowView));
            mDocumentsAndSeries.Items.Add(CreateMenuButton("DocumentSeriesNumbers", Utils.Localization.Language.Translate(30092), new CommandParameter(typeof(EntityListViewModel), typeof(XConfigDocumentsCountersViewModel)), "16x16/document_numbers.png", "32x32/document_numbers.png", ShowView));
            // Layout is the only entry in this group that opens a view model directly rather than
            // an entity list.
            mDocumentsAndSeries.Items.Add(CreateMenuButton("Layout", Utils.Localization.Language.Translate(30093), new CommandParameter(typeof(LayoutViewModel)), "16x16/order-design.png", "32x32/order-design.png", ShowView));
            #endregion

            #region Digital Archive
            MenuGroup mDigitalArchive = new MenuGroup("DigitalArchive", Utils.Localization.Language.Translate(38775));
            mDiverseGroup.Items.Add(mDigitalArchive);
            // The digital archive group and its single button share one translated caption.
            mDigitalArchive.Items.Add(CreateMenuButton("DigitalArchive", Utils.Localization.Language.Translate(38775), new CommandParameter(typeof(DigitalArchiveViewModel)), "16x16/archive.png", "32x32/archive.png", ShowView));

            #endregion

            #region Taxes
            MenuGroup mTaxes = new MenuGroup("TaxesGroup", Utils.Localization.Language.Translate(31335));
            mDiverseGroup.Items.Add(mTaxes);

            mTaxes.Items.Add(CreateMenuButton("Taxes", Utils.Localization.Language.Translate(30087), new CommandParameter(typeof(XConfigTaxGroupViewModel)), "16x16/taxes.png", "32x32/taxes.png", ShowView));

            // The split button collects countries, regions, tax codes and taxes. It has no action
            // of its own.
            SplitMenuButton mSplitTaxesConfigs = CreateSplitMenuButton("SplitTaxesGroup", Utils.Localization.Language.Translate(36661), "16x16/gear.png", "32x32/gear.png");
            mSplitTaxesConfigs.Items.Add(CreateMenuButton("Countries", Utils.Localization.Language.Translate(30083), new CommandParameter(typeof(EntityListViewModel), typeof(CountriesViewModel)), "16x16/internet.png", "32x32/internet.png", ShowView));
            mSplitTaxesConfigs.Items.Add(CreateMenuButton("Regions", Utils.Localization.Language.Translate(30084), new CommandParameter(typeof(EntityListViewModel), typeof(RegionsViewModel)), "16x16/internet_browse.png", "32x32/internet_browse.png", ShowView));
            mSplitTaxesConfigs.Items.Add(CreateMenuButton("TaxesCode", Utils.Localization.Language.Translate(30085), new CommandParameter(typeof(EntityListViewModel), typeof(XConfigTaxesCodeViewModel)), "16x16/tag_blue.png", "32x32/tag_blue.png", ShowView));
            mSplitTaxesConfigs.Items.Add(CreateMenuButton("Taxe", Utils.Localization.Language.Translate(30086), new CommandParameter(typeof(EntityListViewModel), typeof(XConfigTaxesViewModel)), "16x16/stats.png", "32x32/stats.png", ShowView));
            mTaxes.Items.Add(mSplitTaxesConfigs);

            // The ecotax list is added for country codes 351, 258, 244 and 34.
            if (Utils.SolroMex.ClientCountryCode == 351 || Utils.SolroMex.ClientCountryCode == 258 || Utils.SolroMex.ClientCountryCode == 244 || Utils.SolroMex.ClientCountryCode == 34)
                mTaxes.Items.Add(CreateMenuButton("ECOTaxes", Utils.Localization.Language.Translate(37326), new CommandParameter(typeof(EntityListViewModel), typeof(RalnoRa.ViewModel.ItemEcoTaxViewModel)), "16x16/ecotax.png", "32x32/ecotax.png", ShowView));

            #endregion

            #region Saft
            // The tax-file group exists when IsPT is true or the country code is 244 or 258.
            if (Utils.SolroMex.IsPT || Utils.SolroMex.ClientCountryCode == 244 || Utils.SolroMex.ClientCountryCode == 258)
            {
                string saftCaption;
                // Codes 244 and 258 get literal captions, and anything else gets the translated
                // caption. Example: with code 258, saftCaption is "SAF-T_MZ" and the branch below
                // adds a single GlobalSales button with the parameter "globalSalesMZ".
                switch (Utils.SolroMex.ClientCountryCode)
                {
                    case 244:
                        saftCaption = "SAF-T_AO";
                        break;
                    case 258:
                        saftCaption = "SAF-T_MZ";
                        break;
                    default:
                        saftCaption = Utils.Localization.Language.Translate(30096);
                        break;
                }
                MenuGroup mSaft = new MenuGroup("SaftGroup", saftCaption);

                // For code 244 there are four buttons. Their strings "simplifiedSalesAO",
                // "globalSalesAO", "simplifiedPurchasesAO" and "globalPurchasesAO" are what
                // ShowSaftView receives.
                if (Utils.SolroMex.ClientCountryCode == 244)
                {
                    mSaft.Items.Add(CreateMenuButton("SimplifiedSales", "Vendas mensal", "simplifiedSalesAO", "16x16/saft.png", "32x32/saft.png", a => { ShowSaftView(a); }));
                    mSaft.Items.Add(CreateMenuButton("GlobalSales", "Vendas Global", "globalSalesAO", "16x16/saft.png", "32x32/saft.png", a => { ShowSaftView(a); }));
                    mSaft.Items.Add(CreateMenuButton("SimplifiedPurchases", "Compras mensal", "simplifiedPurchasesAO", "16x16/saft.png", "32x32/saft.png", a => { ShowSaftView(a); }));
                    mSaft.Items.Add(CreateMenuButton("GlobalPurchases", "Compras Global", "globalPurchasesAO", "16x16/saft.png", "32x32/saft.png", a => { ShowSaftView(a); }));
                }
                else if (Utils.SolroMex.ClientCountryCode == 258)
                {
                    // The key "GlobalSales" is also used in the 244 branch, but only one of the
                    // branches runs.
                    mSaft.Items.Add(CreateMenuButton("GlobalSales", "Vendas Global", "globalSalesMZ", "16x16/saft.png", "32x32/saft.png", a => { ShowSaftView(a); }));
                }
                else
                {
                    // In the default branch, transport documents need their module, the simplified
                    // and global exports pass "simplified" and "global", and the inventory export
                    // needs the inventory tax-file module.
                    if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_TransportDocuments))
                        mSaft.Items.Add(CreateMenuButton("TransportDocuments", Utils.Localization.Language.Translate(30097), new CommandParameter(typeof(TransportDocumentsViewModel)), "16x16/transport.png", "32x32/transport.png", ShowView));

                    mSaft.Items.Add(CreateMenuButton("SimplifiedSaft", Utils.Localization.Language.Translate(30098), "simplified", "16x16/saft.png", "32x32/saft.png", a => { ShowSaftView(a); }));
                    mSaft.Items.Add(CreateMenuButton("GlobalSaft", Utils.Localization.Language.Translate(30099), "global", "16x16/saft.png", "32x32/saft.png", a => { ShowSaftView(a); }));
                    if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_InventorySaft))
                        mSaft.Items.Add(CreateMenuButton("Stock", Utils.Localization.Language.Translate(35336), "stock", "16x16/inventorySaft.png", "32x32/inventorySaft.png", a => { ShowSaftView(a); }));
                }


                // The tax-file group follows the taxes group in the miscellaneous page.
                mDiverseGroup.Items.Add(mSaft);
            }
            #endregion

            MenuGroup mUtilsGroup = new MenuGroup("Utils", Utils.Localization.Language.Translate(32719));

            // Calc goes through ShowSingleView rather than ShowView.
            mUtilsGroup.Items.Add(CreateMenuButton("Calc", Utils.Localization.Language.Translate(32720), new CommandParameter(typeof(CalcViewModel)), "16x16/calc.png", "32x32/calc.png", ShowSingleView));

            // The import, export and import-options entries use the string overload. Export and
            // import options pass an empty string.
            mUtilsGroup.Items.Add(CreateMenuButton("ImportSAFTData", Utils.Localization.Language.Translate(38776), "importSAFTData", "16x16/saft_import.png", "32x32/saft_import.png", ShowImportSaftData));

            mUtilsGroup.Items.Add(CreateMenuButton("exportResources", Utils.Localization.Language.Translate(40410), "", "16x16/zip.png", "32x32/zip.png", ShowExportChooserView));

            mUtilsGroup.Items.Add(CreateMenuButton("importResources", Utils.Localization.Language.Translate(40411), "", "16x16/zip.png", "32x32/zip.png", ShowImportOptions));



            // The checking-account rebuild passes "RebuildCheckingAccount" to the
            // RebuildCheckingAccount handler.
            mUtilsGroup.Items.Add(CreateMenuButton("RebuildCheckingAccount", Utils.Localization.Language.Translate(38063), "RebuildCheckingAccount",
                    "16x16/account_book-update.png", "32x32/account_book-update.png", RebuildCheckingAccount));

            // The B2BConsole entry is added to the utilities group when
            // Business.ZENSALIAManager.IsActiveModule is true. Its key matches the debug-group
            // button.
            if (Business.ZENSALIAManager.IsActiveModule)
            {
                mUtilsGroup.Items.Add(CreateMenuButton("B2BConsole", Utils.Localization.Language.Translate(46630), new CommandParameter(typeof(B2BConsoleViewModel)),
                    "smartconnect/ZENSALIA_48x48.png", "smartconnect/ZENSALIA_48x48.png", ShowView));
            }

            // With Utils.GlobalVars.IsQeroActive true, a contingency report type is opened through
            // ShowReportView.
            if (Utils.GlobalVars.IsQeroActive)
            {
                mUtilsGroup.Items.Add(CreateMenuButton("ManualQeroContingency", Utils.Localization.Language.Translate(42200)
                    , new CommandParameter(typeof(RalnoRa.GC.Reports.Model.ManualQeroContingencyReport))
                    , "16x16/qero_active.png", "32x32/qero_active.png", ShowReportView));
            }

            // The cloud console button needs IsXDCloudActive and uses the same 32x32 image for
            // both icons.
            if (Utils.GlobalVars.IsXDCloudActive)
            {
                mUtilsGroup.Items.Add(CreateMenuButton("XDCloudConsole", Utils.Localization.Language.Translate(42201), new CommandParameter(typeof(XDCloudConsoleViewModel)),
                    "32x32/XDCloudGear.png", "32x32/XDCloudGear.png", ShowView));
            }

            // The utilities group is added last in the miscellaneous page, which then joins _menu
            // after the add-ins page.
            mDiverseGroup.Items.Add(mUtilsGroup);

            _menu.Items.Add(mDiverseGroup);
            #endregion

            #region >> System <<<
            // The system page's group order is: preferences, certificates, optional GDPR, optional
            // task scheduler, backup, updates, optional country group, optional scripts, external
            // access, offline, licensing, about.
            MenuGroup mSystemGroup = new MenuGroup("SystemMenu", Utils.Localization.Language.Translate(30006));

            #region > Preferences
            MenuGroup mPrefsGroup = new MenuGroup("preferences", Utils.Localization.Language.Translate(32721));

            #region preferences
            // Preferences passes an empty string to ShowPreferencesOptions. The plugin manager
            // passes "pluginManager" to ShowPluginManager.
            mPrefsGroup.Items.Add(CreateMenuButton("PreferencesConfigs", Utils.Localization.Language.Translate(30082), "",
                       "16x16/gear.png", "32x32/gear.png", ShowPreferencesOptions));
            #endregion

            #region > Plugin Manager
            mPrefsGroup.Items.Add(CreateMenuButton("PluginManager", Utils.Localization.Language.Translate(42202), "pluginManager",
                       "16x16/piece.png", "32x32/piece.png", ShowPluginManager));
            #endregion

            mSystemGroup.Items.Add(mPrefsGroup);
            #endregion


            #region > Certificates

            MenuGroup mCertificatesGroup = new MenuGroup("Certificates", Utils.Localization.Language.Translate(36108));

            // PDF signing passes an empty string to ShowPdfSigningManagerView.
            mCertificatesGroup.Items.Add(CreateMenuButton("PdfSigning", Utils.Localization.Language.Translate(36109), "",
                   "16x16/certificate.png", "32x32/certificate.png", ShowPdfSigningManagerView));

            mSystemGroup.Items.Add(mCertificatesGroup);
            #endregion
            #region > Backup
            // The backup group is created here and filled over the next few sections. It is added
            // to the system page only after the GDPR and task-scheduler groups.
            MenuGroup mBackupGroup = new MenuGroup("BackupGroup", Utils.Localization.Language.Translate(30094));
            mBackupGroup.Items.Add(CreateMenuButton("Backup", Utils.Localization.Language.Translate(30095), new CommandParameter(typeof(BackupManagerViewModel)), "16x16/zip.png"
                , "32x32/zip.png", ShowView));
            #endregion

            #region Support
            // Unlike the other CreateSplitMenuButton calls, this one receives an action,
            // SupportButton, as its fifth argument.
            SplitMenuButton mSupportGroup = CreateSplitMenuButton("Support", Utils.Localization.Language.Translate(32723),
                "16x16/compress_database.png", "32x32/compress_database.png",
                new Action<RalnoRa.Framework.CommandParameter>(SupportButton));
            // The error-log entry passes "erroLogUpdate" to RequestTerminalErrorLog.
            mSupportGroup.Items.Add(CreateMenuButton("erroLogUpdate", Utils.Localization.Language.Translate(45754), "erroLogUpdate", "16x16/server_compress.png",
                "32x32/server_compress.png", RequestTerminalErrorLog));
            // The support split button goes into the backup group after the Backup button.
            mBackupGroup.Items.Add(mSupportGroup);

            mBackupGroup.Items.Add(CreateMenuButton("RemoteSupport", Utils.Localization.Language.Translate(32724), "suporteRemoto",
                        "16x16/internet.png", "32x32/internet.png  ", RemoteSupportButton));
            #endregion

            #region > System Maintenance

            // The maintenance split button groups database diagnosis, compression, collation and
            // engine fixes, and document clearing. All five pass an empty string.
            SplitMenuButton mSystemMaintenanceButton = CreateSplitMenuButton("MaintenanceBDGroup", Utils.Localization.Language.Translate(42203),
                "16x16/database-gear.png", "32x32/database-gear.png");

            mSystemMaintenanceButton.Items.Add(CreateMenuButton("bdDiagnosis", Utils.Localization.Language.Translate(45545), "",
                        "16x16/zoom.png", "32x32/zoom.png", BDDiagnosis));

            mSystemMaintenanceButton.Items.Add(CreateMenuButton("CompressDb", Utils.Localization.Language.Translate(32722), "",
              "16x16/compress_database.png", "32x32/compress_database.png", CompressDatabase));





            mSystemMaintenanceButton.Items.Add(CreateMenuButton("fixCollation", Utils.Localization.Language.Translate(42204), "",
                    "16x16/database_server.png", "32x32/database_server.png", FixCollation));

            mSystemMaintenanceButton.Items.Add(CreateMenuButton("fixEngine", Utils.Localization.Language.Translate(42205), "",
                    "16x16/database_server.png", "32x32/database_server.png", FixEngine));

            mSystemMaintenanceButton.Items.Add(CreateMenuButton("clearDocuments", Utils.Localization.Language.Translate(32725), "",
                "16x16/table_stack-remove.png", "32x32/table_stack-remove.png", ClearDocuments));

            // The maintenance split button is followed in the backup group by the OS test entry,
            // which passes "OsTest".
            mBackupGroup.Items.Add(mSystemMaintenanceButton);

            mBackupGroup.Items.Add(CreateMenuButton("OsTest", Utils.Localization.Language.Translate(42004), "OsTest",
                        "16x16/computer.png", "32x32/computer.png", OsTest));

            #endregion

            #region Updates

            // The updates group holds three entries, each passing its own string to its own
            // handler.
            MenuGroup mUpdatesGroup = new MenuGroup("UpdateGroup", Utils.Localization.Language.Translate(32726));
            mUpdatesGroup.Items.Add(CreateMenuButton("autoupdate", Utils.Localization.Language.Translate(32727), "autoUpdate",
                        "16x16/database-update.png", "32x32/database-update.png", AutoUpdateButton));

            mUpdatesGroup.Items.Add(CreateMenuButton("autopen", Utils.Localization.Language.Translate(42206), "autoPen",
                       "16x16/database-update.png", "32x32/database-update.png", AutoPenButton));

            mUpdatesGroup.Items.Add(CreateMenuButton("updateconfig", Utils.Localization.Language.Translate(46472), "updateConfig",
                        "16x16/database-gear.png", "32x32/database-gear.png", UpdateConfigButton));
            #endregion

            #region > External Access

            MenuGroup mExternalGroup = new MenuGroup("ExternalAccessGroup", Utils.Localization.Language.Translate(32729));

            // The smart connections entry here uses a translated caption and needs the auto-answer
            // module.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_AutoAnswer))
            {
                mExternalGroup.Items.Add(CreateMenuButton("SmartConnections", Utils.Localization.Language.Translate(42207), new CommandParameter(typeof(RalnoRa.ViewModel.SmartConnectionsViewModel)),
                        "16x16/cloud_server.png", "32x32/cloud_server.png", ShowView));
            }

            // Database system, external connections and cache reload pass the strings "bdSystem",
            // "extConnt" and "ReloadCache".
            mExternalGroup.Items.Add(CreateMenuButton("BDSystem", Utils.Localization.Language.Translate(34698), "bdSystem",
                        "16x16/database_server.png", "32x32/database_server.png", ShowBDSystemView));

            mExternalGroup.Items.Add(CreateMenuButton("ExtConn", Utils.Localization.Language.Translate(35971), "extConnt",
                        "16x16/database-gear.png", "32x32/database-gear.png", ShowExternConnView));

            mExternalGroup.Items.Add(CreateMenuButton("ReloadCache", Utils.Localization.Language.Translate(37737), "ReloadCache",
                        "16x16/database-execute.png", "32x32/database-execute.png", ReloadCache));
            #endregion


            #region >Offline Configuration<

            // The offline group's three entries pass their own names as strings to their handlers.
            MenuGroup mOfflineConfigurationGroup = new MenuGroup("OffllineConfigurationGroup", Utils.Localization.Language.Translate(38600));

            mOfflineConfigurationGroup.Items.Add(CreateMenuButton("OfflineConfiguration", Utils.Localization.Language.Translate(38520), "OfflineConfiguration",
            "16x16/database-delete.png", "32x32/database-delete.png", OfflineConfiguration));

            mOfflineConfigurationGroup.Items.Add(CreateMenuButton("OfflineUpload", Utils.Localization.Language.Translate(38598), "OfflineUpload",
            "16x16/database-update.png", "32x32/database-update.png", OfflineUpload));

            mOfflineConfigurationGroup.Items.Add(CreateMenuButton("OfflineDownload", Utils.Localization.Language.Translate(38599), "OfflineDownload",
            "16x16/database-update.png", "32x32/database-update.png", OfflineDownload));

            #endregion


            #region >> About <<<
            MenuGroup mLicensingGroup = new MenuGroup("LicensingGroup", Utils.Localization.Language.Translate(30100));
            // License and rectify-license pass "licence" and "rLicence".
            mLicensingGroup.Items.Add(CreateMenuButton("License", Utils.Localization.Language.Translate(30101), "licence",
                      "16x16/license.png", "32x32/license.png", ShowLicenseView));

            mLicensingGroup.Items.Add(CreateMenuButton("RectifyLicense", Utils.Localization.Language.Translate(32731), "rLicence",
                        "16x16/license.png", "32x32/license.png", RectifyLicense));

            // License extension appears only for the PerPoint or Combined business models.
            if (Utils.SolroMex.BusinessModel == License.XDBusinessModels.PerPoint || Utils.SolroMex.BusinessModel == License.XDBusinessModels.Combined)
                mLicensingGroup.Items.Add(CreateMenuButton("ExtendLicense", Utils.Localization.Language.Translate(39429), "rLicenceExtension",
                      "16x16/license.png", "32x32/license.png", ExtendLicense));

            // The certificate printing entry appears for country codes 351 and 244.
            if (Utils.SolroMex.ClientCountryCode == 351 || Utils.SolroMex.ClientCountryCode == 244)
                mLicensingGroup.Items.Add(CreateMenuButton("printXDCertificate", Utils.Localization.Language.Translate(38086), "printXDCertificate",
                    "16x16/certificate-print.png", "32x32/certificate-print.png", printXDCertificate));

            MenuGroup mAboutGroup = new MenuGroup("aboutGroup", Utils.Localization.Language.Translate(32732));

            // OpenWebUrl receives the address string itself as the button's parameter.
            mAboutGroup.Items.Add(CreateMenuButton("videoTutorials", Utils.Localization.Language.Translate(37167), "http://tutorials.example/manuais-videos.php",
                       "16x16/video_file.png", "32x32/video_file.png", OpenWebUrl));

            #endregion

            // The GDPR configuration group needs the GDPR module and opens GDPRManagerViewModel.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_GDPR))
            {
                MenuGroup mGdprGroup = new MenuGroup("GDPRGroup", Utils.Localization.Language.Translate(42059));
                mGdprGroup.Items.Add(CreateMenuButton("GDPRConfig", Utils.Localization.Language.Translate(30030), new CommandParameter(typeof(RalnoRa.ViewModel.GDPRManagerViewModel)), "16x16/protection-employees.png", "32x32/protection-employees.png", ShowView));

                mSystemGroup.Items.Add(mGdprGroup);
            }

            // The task-scheduler group and its button share the key "xdTaskSchedulerGroup". The
            // button opens EntityListViewModel over XDTaskSchedulerViewModel.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_xdTaskSchedule))
            {
                MenuGroup mXDTaskScheduleGroup = new MenuGroup("xdTaskSchedulerGroup", Utils.Localization.Language.Translate(43736));
                mXDTaskScheduleGroup.Items.Add(CreateMenuButton("xdTaskSchedulerGroup", Utils.Localization.Language.Translate(46155), new CommandParameter(typeof(EntityListViewModel), typeof(GC.ViewModel.XDTaskSchedulerViewModel)), "16x16/time.png", "32x32/time.png", ShowView));

                mSystemGroup.Items.Add(mXDTaskScheduleGroup);
            }

            // Backup and updates are placed after the optional GDPR and task-scheduler groups.
            mSystemGroup.Items.Add(mBackupGroup);

            mSystemGroup.Items.Add(mUpdatesGroup);

            #region Angola

            // The Angola group appears for country code 244 or whenever a debugger is attached,
            // with literal captions.
            if (Utils.SolroMex.ClientCountryCode == 244 || System.Diagnostics.Debugger.IsAttached)
            {
                MenuGroup UtilsGroup = new MenuGroup("aoUpdate", "Angola");

                UtilsGroup.Items.Add(CreateMenuButton("UpdateAOSeriesAndTaxes", "Migração Iva", "UpdateAOSeriesAndTaxesWizardManager", "16x16/task.png", "32x32/task.png", (param) =>
                {
                    // The wizard is looked up by param.Action. When GetService returns null, the
                    // click does nothing.
                    Framework.WizardFactory wizard = Framework.Services.WizardFactoryService.GetService(param.Action);
                    if (wizard != null)
                    {
                        List<object> viewModels;
                        // ShowManager's out parameter requires the viewModels local, even though
                        // nothing else here reads it.
                        wizard.ShowManager(out viewModels);
                    }
                }
                ));


                mSystemGroup.Items.Add(UtilsGroup);
            }

            #endregion

            #region Automation Scripts

            // Automation scripts need their module and a country code other than 244.
            // BuildScriptMenus must fill _scriptGroup before it is added.
            if (Utils.SolroMex.IsModuleActive(License.LicenseModules.XDGC_Automation_Scripts) && Utils.SolroMex.ClientCountryCode != 244)
            {
                BuildScriptMenus();
                mSystemGroup.Items.Add(_scriptGroup);

            }
            #endregion

            // External access, offline, licensing and about close the system page, in that order.
            mSystemGroup.Items.Add(mExternalGroup);

            mSystemGroup.Items.Add(mOfflineConfigurationGroup);
            mSystemGroup.Items.Add(mLicensingGroup);
            mSystemGroup.Items.Add(mAboutGroup);


            // The system page is the last page added to _menu.
            _menu.Items.Add(mSystemGroup);
            #endregion

            #region Plugins Group

            // LoadAllPlugins receives the add-ins page that is already in _menu, so it runs after
            // every other page is in place.
            LoadAllPlugins(mAddInGroup);
            #endregion

            #region Override menus base on user preferences (FAVORITE)
            // CreateFavoritesMenu is called last, once every page, including the add-ins page, has
            // been built and added.
            CreateFavoritesMenu();
            #endregion
        }
    }
}
