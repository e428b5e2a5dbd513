/*
 * Builds the trees of Node objects behind tree views. The main one is a permission tree drawn from
 * the menu groups, to which fixed retail, POS, document, dashboard and sensitive-data branches are
 * added. The others are id/parent trees for item families, scale sections, campaign stores and
 * terminals, account categories and digital archive folders. Every builder writes into the static
 * Nodes collection, so all instances share one tree: the constructor and BuilderTree replace it,
 * BuilderTreeFamilies clears it, and the other builders only append roots, so they expect a
 * freshly constructed instance. In the permission builders each link is made in both directions by
 * hand, adding the parent to the node's Parent list and the node to the parent's Children. Once a
 * family tree exists, the public family methods walk Nodes depth-first to rename, add, select or
 * remove nodes, and CheckNodes folds child check states up into tri-state parent values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Utils
{
    public class TreeBuilder
    {
        /// <summary>
        /// When true the menu tree is built for command lookup: group and split-button nodes get
        /// their Key as CommandId, and the entity-list option groups and the retail and POS
        /// branches are left out.
        /// </summary>
        private bool _getCommandIds;
        /// <summary>
        /// Static, so every TreeBuilder shares and overwrites the same tree. The family edit
        /// methods below search this collection, not a per-instance one.
        /// </summary>
        public static ObservableCollection<Node> Nodes { get; private set; }

        /// <summary>
        /// A new empty collection per instance matters because the scale-section, campaign,
        /// account-category and digital-archive builders add roots without clearing, so reusing one
        /// instance for two of them would leave both sets of roots in Nodes.
        /// </summary>
        public TreeBuilder(bool getCommandIds = false)
        {
            _getCommandIds = getCommandIds;
            Nodes = new ObservableCollection<Node>();
        }

        /// <summary>
        /// Walks the top-level menu groups in order, hangs each one under a single translated root,
        /// then adds extra nodes to particular menus and fixed permission branches. Groups get a
        /// CommandId only in command-id mode, while menu buttons always carry theirs (see addNode).
        /// </summary>
        public ObservableCollection<Node> BuilderTree(RalnoRa.Framework.MenuGroups Menu)
        {
            // Replaced rather than cleared, so a view still holding the previous collection keeps
            // the old tree.
            Nodes = new ObservableCollection<Node>();
            Node root = new Node("XD", Language.Translate(30319));
            Nodes.Add(root);
            foreach (MenuGroup mgroup in Menu.Items)
            {
                // The favourites page is left out together with everything inside it.
                if (mgroup.Key != "FavoritesPage")
                {
                    Node currentNode = new Node(mgroup.Key, mgroup.Caption);
                    if (_getCommandIds)
                    {
                        currentNode.CommandId = mgroup.Key;
                    }
                    currentNode.Parent.Add(root);
                    root.Children.Add(currentNode);
                    // The Scheduler edition group is created before addNode runs, so it is the
                    // first child of the scheduler menu, ahead of the menu's own entries.
                    if (mgroup.Key == "SchedulerMenu")
                    {
                        CreateOptionsEditionScheduler(currentNode, "Scheduler");
                    }
                    // Everything the reports and service-order additions below index into or
                    // append after must already exist, so these steps come after the recursive
                    // menu copy.
                    addNode(currentNode, mgroup.Items);
                    // Dashboard widget permissions are appended after the reports menu's own
                    // items.
                    if (currentNode.Key == "ReportsMenu")
                    {
                        AddPermissionsToDashboard(currentNode);
                    }

                    if (currentNode.Key == "ServiceOrderTab")
                    {
                        // Assumes the service-order tab's first child has at least six children:
                        // index [0][0] receives the order actions and [0][5] the intervention
                        // actions. A shorter menu throws ArgumentOutOfRangeException here.
                        AddSatOrderServiceActionsPermissions(currentNode.Children[0].Children[0], "SAT_SO_");

                        AddSatInterventionsActionsPermissions(currentNode.Children[0].Children[5], "SAT_IT_");
                    }
                }
            }

            // Document-type permissions are added in both modes, after every menu group, so they
            // follow the menu entries among the root's children.
            AddDocumentPermissions(root);


            // In command-id mode the tree holds only the menu, the document branch and, if
            // enabled, the sensitive-data group.
            if (!_getCommandIds)
            {
                AddPermissionsToXDRetail(root);

                AddPermissionsToXDPos(GlobalVars.GlobalXDPosActions, root);
            }

            // Adicionar menu para os utilizadores conseguirem alterar opções relacionadas com os dados sensíveis
            if (SolroMex.IsModuleActive(LicenseModules.XD3000_GDPR) && GlobalVars.GDPR.Active)
            {
                #region GDPR

                // Both the licence module and the runtime GDPR setting must be on. This group is
                // attached last, after the retail and POS branches, and its six leaves use fixed
                // keys. The POS builder skips any action id starting with SensitiveData, so those
                // ids do not appear twice.
                Node root_GDPR = new Node("SensitiveData", Language.Translate(39917));

                Node leaf_GDPR = new Node("SensitiveData_Show", Language.Translate(44971));
                leaf_GDPR.Parent.Add(root_GDPR);
                root_GDPR.Children.Add(leaf_GDPR);

                leaf_GDPR = new Node("SensitiveData_Config", Language.Translate(39919));
                leaf_GDPR.Parent.Add(root_GDPR);
                root_GDPR.Children.Add(leaf_GDPR);

                leaf_GDPR = new Node("SensitiveData_Forget", Language.Translate(44336));
                leaf_GDPR.Parent.Add(root_GDPR);
                root_GDPR.Children.Add(leaf_GDPR);

                leaf_GDPR = new Node("SensitiveData_ShowData", Language.Translate(44337));
                leaf_GDPR.Parent.Add(root_GDPR);
                root_GDPR.Children.Add(leaf_GDPR);

                leaf_GDPR = new Node("ConsentmentRequest", Language.Translate(44338));
                leaf_GDPR.Parent.Add(root_GDPR);
                root_GDPR.Children.Add(leaf_GDPR);

                leaf_GDPR = new Node("GDPRConfig", Language.Translate(44339));
                leaf_GDPR.Parent.Add(root_GDPR);
                root_GDPR.Children.Add(leaf_GDPR);

                root.Children.Add(root_GDPR);

                #endregion GDPR
            }

            // Returns the static collection itself, which holds the single root built above.
            return Nodes;
        }

        /// <summary>
        /// Adds four groups under the given node, each with leaf actions: edition (new, save,
        /// delete), issuing (quote, invoice), lock/unlock and printing (print, preview, labels).
        /// Keys are the prefix joined to a suffix with no separator, so "SAT_SO_" gives
        /// "SAT_SO_edition", "SAT_SO_lockSO" and so on. Calling it twice on one node with the same
        /// prefix would give duplicate keys.
        /// </summary>
        private void AddSatOrderServiceActionsPermissions(Node serviceOrderNode, string key)
        {
            //Create Node
            Node EditionNode = new Node(key + "edition", Language.Translate(30425));
            EditionNode.Parent.Add(serviceOrderNode);
            serviceOrderNode.Children.Add(EditionNode);
            //Create Children Options
            Node leaf;
            leaf = new Node(key + "new", Language.Translate(30426));
            leaf.Parent.Add(EditionNode);
            EditionNode.Children.Add(leaf);

            leaf = new Node(key + "save", Language.Translate(30427));
            leaf.Parent.Add(EditionNode);
            EditionNode.Children.Add(leaf);

            leaf = new Node(key + "delete", Language.Translate(30428));
            leaf.Parent.Add(EditionNode);
            EditionNode.Children.Add(leaf);

            //Criar Opções Emitir
            Node OptionsNode = new Node(key + "options", Language.Translate(44310));
            OptionsNode.Parent.Add(serviceOrderNode);
            serviceOrderNode.Children.Add(OptionsNode);

            leaf = new Node(key + "IssueQuote", Language.Translate(42637));
            leaf.Parent.Add(OptionsNode);
            OptionsNode.Children.Add(leaf);

            leaf = new Node(key + "IssueInvoice", Language.Translate(42638));
            leaf.Parent.Add(OptionsNode);
            OptionsNode.Children.Add(leaf);

            //Criar Opções Bloquear/Desbloquear
            Node lockNode = new Node(key + "lockSOorUnlockSO", Language.Translate(44972));
            lockNode.Parent.Add(serviceOrderNode);
            serviceOrderNode.Children.Add(lockNode);

            leaf = new Node(key + "lockSO", Language.Translate(42629));
            leaf.Parent.Add(lockNode);
            lockNode.Children.Add(leaf);

            leaf = new Node(key + "unlockSO", Language.Translate(42649));
            leaf.Parent.Add(lockNode);
            lockNode.Children.Add(leaf);

            //Criar Opções Imprimir
            Node PrintingNode = new Node(key + "printingEntity", Language.Translate(32876));
            PrintingNode.Parent.Add(serviceOrderNode);
            serviceOrderNode.Children.Add(PrintingNode);

            leaf = new Node(key + "print", Language.Translate(30408));
            leaf.Parent.Add(PrintingNode);
            PrintingNode.Children.Add(leaf);

            leaf = new Node(key + "preview", Language.Translate(30409));
            leaf.Parent.Add(PrintingNode);
            PrintingNode.Children.Add(leaf);

            leaf = new Node(key + "printLabels", Language.Translate(32373));
            leaf.Parent.Add(PrintingNode);
            PrintingNode.Children.Add(leaf);
        }

        /// <summary>
        /// Same layout as the order version but with its own caption for the options group, no lock
        /// group, and an extra stopwatch group holding play and pause. Keys take the same
        /// prefix-plus-suffix form, e.g. "SAT_IT_" gives "SAT_IT_cronoPlay".
        /// </summary>
        private void AddSatInterventionsActionsPermissions(Node serviceOrderNode, string key)
        {
            //Create Node
            Node EditionNode = new Node(key + "edition", Language.Translate(30425));
            EditionNode.Parent.Add(serviceOrderNode);
            serviceOrderNode.Children.Add(EditionNode);
            //Create Children Options
            Node leaf;
            leaf = new Node(key + "new", Language.Translate(30426));
            leaf.Parent.Add(EditionNode);
            EditionNode.Children.Add(leaf);

            leaf = new Node(key + "save", Language.Translate(30427));
            leaf.Parent.Add(EditionNode);
            EditionNode.Children.Add(leaf);

            leaf = new Node(key + "delete", Language.Translate(30428));
            leaf.Parent.Add(EditionNode);
            EditionNode.Children.Add(leaf);

            //Criar Opções Emitir
            Node OptionsNode = new Node(key + "options", Language.Translate(4185));
            OptionsNode.Parent.Add(serviceOrderNode);
            serviceOrderNode.Children.Add(OptionsNode);

            leaf = new Node(key + "IssueQuote", Language.Translate(42637));
            leaf.Parent.Add(OptionsNode);
            OptionsNode.Children.Add(leaf);

            leaf = new Node(key + "IssueInvoice", Language.Translate(42638));
            leaf.Parent.Add(OptionsNode);
            OptionsNode.Children.Add(leaf);

            //Criar Opções Imprimir
            Node PrintingNode = new Node(key + "printingEntity", Language.Translate(32876));
            PrintingNode.Parent.Add(serviceOrderNode);
            serviceOrderNode.Children.Add(PrintingNode);

            leaf = new Node(key + "print", Language.Translate(30408));
            leaf.Parent.Add(PrintingNode);
            PrintingNode.Children.Add(leaf);

            leaf = new Node(key + "preview", Language.Translate(30409));
            leaf.Parent.Add(PrintingNode);
            PrintingNode.Children.Add(leaf);

            //Criar Opções Cronómetro
            Node CronoNode = new Node(key + "crono", Language.Translate(42565));
            CronoNode.Parent.Add(serviceOrderNode);
            serviceOrderNode.Children.Add(CronoNode);

            leaf = new Node(key + "cronoPlay", Language.Translate(15078));
            leaf.Parent.Add(CronoNode);
            CronoNode.Children.Add(leaf);

            leaf = new Node(key + "cronoPause", Language.Translate(25));
            leaf.Parent.Add(CronoNode);
            CronoNode.Children.Add(leaf);
        }

        /// <summary>
        /// Adds an edition group with new, edit and delete leaves, keyed with a dot separator: key
        /// "Scheduler" gives "Scheduler.EditionGroup", "Scheduler.new", "Scheduler.edit" and
        /// "Scheduler.delete".
        /// </summary>
        private void CreateOptionsEditionScheduler(Node MenuButtonNode, string key)
        {
            Node EditionNode = new Node(key + ".EditionGroup", Language.Translate(30306));
            EditionNode.Parent.Add(MenuButtonNode);
            MenuButtonNode.Children.Add(EditionNode);

            Node NewNode = new Node(key + ".new", Language.Translate(30307));
            NewNode.Parent.Add(EditionNode);
            EditionNode.Children.Add(NewNode);

            Node EditNode = new Node(key + ".edit", Language.Translate(30308));
            EditNode.Parent.Add(EditionNode);
            EditionNode.Children.Add(EditNode);

            Node DeleteNode = new Node(key + ".delete", Language.Translate(30309));
            DeleteNode.Parent.Add(EditionNode);
            EditionNode.Children.Add(DeleteNode);
        }

        /// <summary>
        /// Adds a Widgets group with three category nodes under the reports menu, then one node per
        /// registered widget the current user may see. Admins see every widget. Other users see
        /// only widgets for which CheckActionPermission("Widget_" + key) succeeds, so the resulting
        /// tree depends on who is logged in when it is built.
        /// </summary>
        private void AddPermissionsToDashboard(Node root)
        {
            // The group caption is literal text, unlike the translated category captions below.
            Node nodeConfWidgets = new Node("confWidgets", "Widgets");
            nodeConfWidgets.Parent.Add(root);
            root.Children.Add(nodeConfWidgets);

            Node charts = new Node("ChartWidget", Language.Translate(32706));
            charts.Parent.Add(nodeConfWidgets);
            nodeConfWidgets.Children.Add(charts);

            Node reports = new Node("ReportWidget", Language.Translate(30002));
            reports.Parent.Add(nodeConfWidgets);
            nodeConfWidgets.Children.Add(reports);

            Node other = new Node("OtherWidget", Language.Translate(44975));
            other.Parent.Add(nodeConfWidgets);
            nodeConfWidgets.Children.Add(other);

            // Service keys for which GetService returns null produce no node.
            foreach (var item in WidgetService.GetServiceKeys())
            {
                var widget = WidgetService.GetService(item);

                if (widget != null)
                {
                    // The permission key tested here is the same string used below as the widget
                    // node's key.
                    if (!SystemSettings.CurrentUser.IsAdmin && !SystemSettings.CurrentUser.CheckActionPermission("Widget_" + widget.WidgetKeyId))
                    {
                        continue;
                    }
                    // FirstOrDefault compares exact types, so only an attribute whose runtime type
                    // is exactly DisplayNameLocalized counts; a derived attribute class would not
                    // match.
                    var displayNameLocalized = (DisplayNameLocalized)widget.GetType().GetCustomAttributes(true).FirstOrDefault((x) => x.GetType() == typeof(DisplayNameLocalized));
                    // This starting value is always replaced, by the attribute's DisplayName when
                    // one was found and otherwise by Title.
                    string widgetDisplayName = widget.WidgetKeyId;
                    if (displayNameLocalized != null)
                    {
                        widgetDisplayName = displayNameLocalized.DisplayName;
                    }
                    else
                    {
                        widgetDisplayName = widget.Title;
                    }

                    Node widgetNode = new Node("Widget_" + widget.WidgetKeyId, widgetDisplayName);
                    // Chart and bar-chart widgets go under the chart category, report and
                    // pie-chart widgets under reports, and double-axis, bubble, ranking and gauge
                    // widgets under the third category.
                    switch (widget.WidgetType)
                    {
                        case WidgetTypeId.Charts:
                            widgetNode.Parent.Add(charts);
                            charts.Children.Add(widgetNode);
                            break;
                        case WidgetTypeId.Reports:
                            widgetNode.Parent.Add(reports);
                            reports.Children.Add(widgetNode);
                            break;
                        case WidgetTypeId.BarChart:
                            widgetNode.Parent.Add(charts);
                            charts.Children.Add(widgetNode);
                            break;
                        case WidgetTypeId.PieChart:
                            widgetNode.Parent.Add(reports);
                            reports.Children.Add(widgetNode);
                            break;
                        case WidgetTypeId.DoubleAxisChart:
                            widgetNode.Parent.Add(other);
                            other.Children.Add(widgetNode);
                            break;
                        case WidgetTypeId.BubbleChart:
                            widgetNode.Parent.Add(other);
                            other.Children.Add(widgetNode);
                            break;
                        case WidgetTypeId.RankingReports:
                            widgetNode.Parent.Add(other);
                            other.Children.Add(widgetNode);
                            break;
                        case WidgetTypeId.GaugeBase:
                            widgetNode.Parent.Add(other);
                            other.Children.Add(widgetNode);
                            break;
                        // A widget type with no case here sits directly under the Widgets group,
                        // beside the three category nodes.
                        default:
                            widgetNode.Parent.Add(nodeConfWidgets);
                            nodeConfWidgets.Children.Add(widgetNode);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a fixed xdRetail group whose permission leaves appear in the order of the calls
        /// below, each key carrying the "xdRetail_" prefix. Called only outside command-id mode.
        /// </summary>
        private void AddPermissionsToXDRetail(Node root)
        {
            Node xdRetail = new Node("xdRetail", "XD Retail");

            // Local function that captures xdRetail, so each permission leaf is linked both ways
            // in one call.
            void AddPermissionNodeToXDRetail(Node permissionNode)
            {
                permissionNode.Parent.Add(xdRetail);
                xdRetail.Children.Add(permissionNode);
            }

            // The group is attached to root before its leaves are added; the order makes no
            // difference to the final tree.
            xdRetail.Parent.Add(root);
            root.Children.Add(xdRetail);

            AddPermissionNodeToXDRetail(new Node("xdRetail_setDocument", Language.Translate(38274)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_setSeries", Language.Translate(38275)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_setSalesperson", Language.Translate(38637)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_setCustomer", Language.Translate(38276)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_savecredit", Language.Translate(38332)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_showDiscount", Language.Translate(38565)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_print", Language.Translate(38560)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_printTickets", Language.Translate(38638)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_numericQuantityValue", Language.Translate(38639)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_numericPriceValue", Language.Translate(38640)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_deleteRow", Language.Translate(38671)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_showDocInfo", Language.Translate(38641)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_saveTempTicket", Language.Translate(38642)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_getTempTicket", Language.Translate(38643)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_IssueReceipt", Language.Translate(38326)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_loadDocument", Language.Translate(38644)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_deleteDocument", Language.Translate(38645)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_conversion", Language.Translate(38662)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_origin", Language.Translate(38663)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_TerminalTotals", Language.Translate(38923)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_editItem", Language.Translate(37152)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_saveSuspended", Language.Translate(38316)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_openSuspended", Language.Translate(38317)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_importInventoryCount", Language.Translate(33826)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_importPDT", Language.Translate(38862)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_manualCheckingAccount", Language.Translate(39360)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_businessAccountLedger", Language.Translate(39363)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_openCashier", Language.Translate(39506)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_editCashierOpening", Language.Translate(46430)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_closeCashier", Language.Translate(39507)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_cashierManagement", Language.Translate(47129)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_editCashierDeclaredInSession", Language.Translate(46939)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_getDailySummary", Language.Translate(2049)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_configRubyMaxima", Language.Translate(39509)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_LockUser", Language.Translate(38646)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_showShortcutConfig", Language.Translate(31119)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_showBackoffice", Language.Translate(38647)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_GetScaleValue", Language.Translate(38648)));
            AddPermissionNodeToXDRetail(new Node("xdRetail_OpenDrawer", Language.Translate(38318)));
        }

        /// <summary>
        /// Builds a documents group with one node per document type (quote, order, purchase order,
        /// devolution), each keyed by the enum name. A type node is kept only if it received at
        /// least one series, and the group is attached to root only if at least one type node was
        /// kept, so with no matching series configurations nothing is added.
        /// </summary>
        private void AddDocumentPermissions(Node root)
        {
            Node documents = new Node("documents", Language.Translate(30090));
            documents.Parent.Add(root);

            Node quote = new Node(EDocumentType.Quote.ToString(), Language.Translate(10167));
            if (AddDocumentTypePermission(quote, EDocumentType.Quote))
            {
                quote.Parent.Add(root);
                documents.Children.Add(quote);
            }

            Node order = new Node(EDocumentType.Order.ToString(), Language.Translate(32097));
            if (AddDocumentTypePermission(order, EDocumentType.Order))
            {
                order.Parent.Add(root);
                documents.Children.Add(order);
            }

            Node supplierOrder = new Node(EDocumentType.PurchaseOrder.ToString(), Language.Translate(37107));
            if (AddDocumentTypePermission(supplierOrder, EDocumentType.PurchaseOrder))
            {
                supplierOrder.Parent.Add(root);
                documents.Children.Add(supplierOrder);
            }
            Node devolution = new Node(EDocumentType.Devolution.ToString(), Language.Translate(32142));
            if (AddDocumentTypePermission(devolution, EDocumentType.Devolution))
            {
                devolution.Parent.Add(root);
                documents.Children.Add(devolution);
            }

            // An empty documents group is dropped here, so the tree never shows an empty documents
            // entry.
            if (documents.Children.Count > 0)
            {
                root.Children.Add(documents);
            }
        }

        /// <summary>
        /// Adds one child per entry in the global document-type configuration whose DocumentType
        /// equals the enum's integer value. Each child is keyed by KeyId and captioned "KeyId -
        /// Description". Returns whether the node now has any children, which for the freshly made
        /// nodes passed in means that at least one configuration matched.
        /// </summary>
        private bool AddDocumentTypePermission(Node root, EDocumentType docType)
        {
            foreach (XConfigDocumentsTypesBE config in GlobalVars.GlobalListXConfigDocumentsTypes)
            {
                if (config.DocumentType == ((int)docType))
                {
                    // Two configurations sharing a KeyId would give two sibling nodes with the
                    // same key.
                    Node series = new Node(config.KeyId, $"{config.KeyId} - {config.Description}");
                    // Only quote and order series get the suspended-document actions.
                    AddDocumentActions(series, docType == EDocumentType.Quote || docType == EDocumentType.Order);
                    series.Parent.Add(root);
                    root.Children.Add(series);
                }
            }
            return root.Children.Count > 0;
        }

        /// <summary>
        /// Appends the standard action leaves to a series node, each keyed by the node's Key plus a
        /// dotted suffix. A series keyed "S1" receives "S1.View", "S1.New", "S1.Edit" and
        /// "S1.Delete", and with includeSuspendedActions also "S1.saveSuspended" and
        /// "S1.openSuspended".
        /// </summary>
        private void AddDocumentActions(Node documentNode, bool includeSuspendedActions)
        {
            Node leaf = new Node($"{documentNode.Key}.View", Language.Translate(13507));
            leaf.Parent.Add(documentNode);
            documentNode.Children.Add(leaf);

            leaf = new Node($"{documentNode.Key}.New", Language.Translate(30307));
            leaf.Parent.Add(documentNode);
            documentNode.Children.Add(leaf);

            leaf = new Node($"{documentNode.Key}.Edit", Language.Translate(30308));
            leaf.Parent.Add(documentNode);
            documentNode.Children.Add(leaf);

            leaf = new Node($"{documentNode.Key}.Delete", Language.Translate(31103));
            leaf.Parent.Add(documentNode);
            documentNode.Children.Add(leaf);
            // The suspended-document leaves reuse the same captions as the retail branch's
            // saveSuspended and openSuspended permissions.
            if (includeSuspendedActions)
            {
                leaf = new Node($"{documentNode.Key}.saveSuspended", Language.Translate(38316));
                leaf.Parent.Add(documentNode);
                documentNode.Children.Add(leaf);

                leaf = new Node($"{documentNode.Key}.openSuspended", Language.Translate(38317));
                leaf.Parent.Add(documentNode);
                documentNode.Children.Add(leaf);
            }
        }

        /// <summary>
        /// Maps each WidgetID value to its translated caption, with one case per value.
        /// </summary>
        private string TranslateEnumWidgetId(WidgetID widgetID)
        {
            switch (widgetID)
            {
                case WidgetID.Document:
                    return Language.Translate(32956);

                case WidgetID.OpenDocumentLines:
                    return Language.Translate(36769);

                case WidgetID.OpenPurchaseOrderLines:
                    return Language.Translate(36770);

                case WidgetID.OpenSupplierOrderLines:
                    return Language.Translate(36771);

                case WidgetID.Chart:
                    return Language.Translate(32957);

                case WidgetID.OpenDocumentCost:
                    return Language.Translate(36772);

                case WidgetID.OpenOrderCost:
                    return Language.Translate(36773);

                case WidgetID.OpenPurchaseOrderCost:
                    return Language.Translate(36774);

                case WidgetID.Points:
                    return Language.Translate(32958);

                case WidgetID.LatestSales:
                    return Language.Translate(36775);

                case WidgetID.MostSoldItems:
                    return Language.Translate(36776);

                case WidgetID.ItemsQuantityReservedInOrders:
                    return Language.Translate(36777);

                case WidgetID.ItemAlert:
                    return Language.Translate(36778);

                case WidgetID.CustomersRegisteredLastMonth:
                    return Language.Translate(36779);

                case WidgetID.SuppliersRegisteredLastMonth:
                    return Language.Translate(36780);

                case WidgetID.SalesCashFlow:
                    return Language.Translate(36781);

                case WidgetID.PaymentsCashFlow:
                    return Language.Translate(36782);

                case WidgetID.ApprovalSupplierOrder:
                    return Language.Translate(36783);

                case WidgetID.CustomerSalesPermanences:
                    return Language.Translate(36784);

                case WidgetID.ItemSalesPermanences:
                    return Language.Translate(36785);

                case WidgetID.SalesComparison:
                    return Language.Translate(36786);

                case WidgetID.WidgetList:
                    return Language.Translate(32948);

                case WidgetID.WidgetSlideShow:
                    return Language.Translate(32951);

                // Any value without a case returns a fixed English prefix followed by the enum
                // name, so a new enum member shows that text until a case is added for it.
                default:
                    return "Please Translate: " + widgetID.ToString();
            }
        }

        /// <summary>
        /// Recursively copies a menu item list under current. Groups and split buttons recurse into
        /// their own Items, while plain menu buttons are leaves apart from the entity-list option
        /// groups. The type tests run in the order written and the first match wins; an item
        /// matching none of them gets no node.
        /// </summary>
        private void addNode(Node current, List<MenuItem> items)
        {
            foreach (MenuItem item in items)
            {
                if (item is MenuGroup)
                {
                    MenuGroup mitem = (MenuGroup)item;
                    Node currentNode = new Node(mitem.Key, mitem.Caption);
                    if (_getCommandIds)
                    {
                        currentNode.CommandId = mitem.Key;
                    }
                    currentNode.Parent.Add(current);
                    current.Children.Add(currentNode);
                    if (mitem.Items.Count > 0)
                    {
                        addNode(currentNode, mitem.Items);
                    }
                }
                else if (item is SplitMenuButton)
                {
                    SplitMenuButton mitem = (SplitMenuButton)item;
                    Node currentNode = new Node(mitem.Key, mitem.Caption);
                    if (_getCommandIds)
                    {
                        currentNode.CommandId = mitem.Key;
                    }
                    currentNode.Parent.Add(current);
                    current.Children.Add(currentNode);
                    // Entity-list options are added only when the split button has a main button,
                    // command ids are not requested, and the command parameter names
                    // EntityListViewModel as its first value. The Name of Parameter2 then becomes
                    // the key prefix. These options come before the split button's own sub-items.
                    if (mitem.HaveMainButton && !_getCommandIds && mitem.CommandParameter != null && mitem.CommandParameter.Parameter1 == typeof(EntityListViewModel))
                    {
                        string entity = mitem.CommandParameter.Parameter2.Name;
                        CreateOptionsEntityListNodes(currentNode, entity);
                    }

                    if (mitem.Items.Count > 0)
                    {
                        addNode(currentNode, mitem.Items);
                    }
                }
                else if (item is MenuButton)
                {
                    MenuButton mitem = (MenuButton)item;
                    Node currentNode = new Node(mitem.Key, mitem.Caption);
                    // Menu buttons take their CommandID in both modes, unlike groups and split
                    // buttons, which get a CommandId only in command-id mode.
                    currentNode.CommandId = mitem.CommandID;
                    currentNode.Parent.Add(current);
                    current.Children.Add(currentNode);
                    // Here CommandParameter is read without a null test, so outside command-id
                    // mode every menu button is expected to carry one, or this line throws
                    // NullReferenceException.
                    if (!_getCommandIds && mitem.CommandParameter.Parameter1 == typeof(EntityListViewModel))
                    {
                        string entity = mitem.CommandParameter.Parameter2.Name;
                        CreateOptionsEntityListNodes(currentNode, entity);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the permission groups offered by an entity list, each keyed by the entity plus a
        /// dotted suffix: entity "CustomerViewModel" gives "CustomerViewModel.new",
        /// "CustomerViewModel.quickPrint" and "CustomerViewModel.ShowBalance". Item lists get a
        /// cost-price node first and customer lists a balance node last. All other entities get
        /// only the edition, print and views/filters groups.
        /// </summary>
        private void CreateOptionsEntityListNodes(Node MenuButtonNode, string entity)
        {
            //Create Node ItemViewModel Permission
            if (entity == typeof(ItemViewModel).Name)
            {
                Node PermissionCostPriceNode = new Node(entity + ".ViewCostPrice", Language.Translate(38313));
                PermissionCostPriceNode.Parent.Add(MenuButtonNode);
                MenuButtonNode.Children.Add(PermissionCostPriceNode);
            }
            // Edition, print and views/filters groups are added for every entity, in this order,
            // after any cost-price node.
            Node EditionNode = new Node(entity + ".EditionGroup", Language.Translate(30306));
            EditionNode.Parent.Add(MenuButtonNode);
            MenuButtonNode.Children.Add(EditionNode);

            Node NewNode = new Node(entity + ".new", Language.Translate(30307));
            NewNode.Parent.Add(EditionNode);
            EditionNode.Children.Add(NewNode);

            Node EditNode = new Node(entity + ".edit", Language.Translate(30308));
            EditNode.Parent.Add(EditionNode);
            EditionNode.Children.Add(EditNode);

            Node DeleteNode = new Node(entity + ".delete", Language.Translate(30309));
            DeleteNode.Parent.Add(EditionNode);
            EditionNode.Children.Add(DeleteNode);

            Node PrintNode = new Node(entity + ".PrintGroup", Language.Translate(30310));
            PrintNode.Parent.Add(MenuButtonNode);
            MenuButtonNode.Children.Add(PrintNode);

            Node QuickNode = new Node(entity + ".quickPrint", Language.Translate(37233));
            QuickNode.Parent.Add(PrintNode);
            PrintNode.Children.Add(QuickNode);

            Node LayoutPrintNode = new Node(entity + ".layoutPrint", Language.Translate(30312));
            LayoutPrintNode.Parent.Add(PrintNode);
            PrintNode.Children.Add(LayoutPrintNode);

            Node LayoutDesignNode = new Node(entity + ".layoutDesign", Language.Translate(30311));
            LayoutDesignNode.Parent.Add(PrintNode);
            PrintNode.Children.Add(LayoutDesignNode);

            // The export entry is a child of the print group, not of the menu button.
            Node ExportNode = new Node(entity + ".ExportGroup", Language.Translate(30313));
            ExportNode.Parent.Add(PrintNode);
            PrintNode.Children.Add(ExportNode);

            Node ViewsAndFiltersNode = new Node(entity + ".ViewsFilters", Language.Translate(30314));
            ViewsAndFiltersNode.Parent.Add(MenuButtonNode);
            MenuButtonNode.Children.Add(ViewsAndFiltersNode);

            Node ManageViewsNode = new Node(entity + ".ManageViews", Language.Translate(30315));
            ManageViewsNode.Parent.Add(ViewsAndFiltersNode);
            ViewsAndFiltersNode.Children.Add(ManageViewsNode);

            Node FiltersNode = new Node(entity + ".ManagerFiltersGroup", Language.Translate(30316));
            FiltersNode.Parent.Add(ViewsAndFiltersNode);
            ViewsAndFiltersNode.Children.Add(FiltersNode);

            //Criar Ver Saldo de Contribuinte
            if (entity == typeof(CustomerViewModel).Name)
            {
                Node balanceNode = new Node(entity + ".ShowBalance", Language.Translate(47193));
                balanceNode.Parent.Add(MenuButtonNode);
                MenuButtonNode.Children.Add(balanceNode);
            }
        }

        /// <summary>
        /// Copies the POS action tree recursively, using each action's Id as key and Description as
        /// caption. The action passed in at the top becomes a direct child of root. A skipped
        /// action drops its whole subtree, because the recursion into its children happens only
        /// inside the check.
        /// </summary>
        private void AddPermissionsToXDPos(UserActionBE action, Node root)
        {
            // Não considerar no menu QuickAccess opções relacionadas com os "Dados sensíveis". Neste caso, os nodes no XProfile serão os criados em "BuilderTree(RalnoRa.Framework.MenuGroups Menu)"
            if (!action.Id.StartsWith("SensitiveData"))
            {
                Node node = new Node(action.Id, action.Description);
                node.Parent.Add(root);
                root.Children.Add(node);

                // Null or empty ChildActions end the recursion for that branch.
                if (action.ChildActions != null && action.ChildActions.Count > 0)
                {
                    for (int i = 0; i < action.ChildActions.Count; i++)
                    {
                        AddPermissionsToXDPos(action.ChildActions[i], node);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the family tree in place under a translated root created with id 0. Clearing,
        /// rather than replacing, keeps the same collection instance, so anything holding a
        /// reference to Nodes sees the new tree.
        /// </summary>
        public ObservableCollection<Node> BuilderTreeFamilies(List<ItemGroupBE> listFamilies)
        {
            Node root = new Node(0, Language.Translate(30317));

            Nodes.Clear();
            Nodes.Add(root);

            BuilderTreeFamilies(root, listFamilies);

            return Nodes;
        }

        private void BuilderTreeFamilies(Node currentNode, List<ItemGroupBE> listFamilies)
        {
            // A node's children are the families whose IdParent equals that node's IdFamily, in
            // list order. With a null list, ?. skips FindAll and the guard below returns, leaving
            // the root with no children. The parent chain must not loop: a family listed as its
            // own parent would recurse without end.
            List<ItemGroupBE> subChildrens = listFamilies?.FindAll(x => x.IdParent == currentNode.IdFamily);

            // Unlike the permission builders, these family nodes are added only to Children; their
            // Parent lists are not filled.
            if (listFamilies != null)
            {
                foreach (ItemGroupBE item in subChildrens)
                {
                    Node nodetemp = new Node(item.Id, item.Description);
                    currentNode.Children.Add(nodetemp);

                    BuilderTreeFamilies(nodetemp, listFamilies);
                }
            }
        }

        /// <summary>
        /// Searches depth-first for the node whose IdFamily equals id and replaces its caption. The
        /// break stops only the loop at the level where the match was found, and the loops above
        /// keep visiting later siblings, so a duplicate id in another branch is renamed too.
        /// </summary>
        public void RefreshDescriptionFamily(int id, string description)
        {
            foreach (Node node in Nodes)
            {
                if (node.IdFamily == id)
                {
                    node.Caption = description;
                    break;
                }
                else if (node.Children.Count != 0)
                {
                    goChildrens(node.Children, id, description);
                }
            }
        }

        /// <summary>
        /// Recursive step with the same rule: a matching node is renamed and not searched further,
        /// and a non-matching node with children is searched.
        /// </summary>
        private void goChildrens(ObservableCollection<Node> children, int id, string description)
        {
            foreach (Node node in children)
            {
                if (node.IdFamily == id)
                {
                    node.Caption = description;
                    break;
                }
                else if (node.Children.Count != 0)
                {
                    goChildrens(node.Children, id, description);
                }
            }
        }

        /// <summary>
        /// Finds parent by reference, adds a new node built from id and description to its
        /// children, and expands it so the new entry is visible. If parent is not in the tree,
        /// nothing is added.
        /// </summary>
        public void addNodeFamily(Node parent, int id, string description)
        {
            foreach (Node node in Nodes)
            {
                if (node == parent)
                {
                    Node noderoot = new Node(id, description);
                    node.Children.Add(noderoot);
                    node.IsExpanded = true;
                    break;
                }
                else if (node.Children.Count != 0)
                {
                    searchParent(node.Children, parent, id, description);
                }
            }
        }

        /// <summary>
        /// Recursive step of the reference search. Adding to the matched node's Children is safe
        /// here because the loop is enumerating that node's siblings, not its children.
        /// </summary>
        private void searchParent(ObservableCollection<Node> children, Node parent, int id, string description)
        {
            foreach (Node node in children)
            {
                if (node == parent)
                {
                    Node noderoot = new Node(id, description);
                    node.Children.Add(noderoot);
                    node.IsExpanded = true;
                    break;
                }
                else if (node.Children.Count != 0)
                {
                    searchParent(node.Children, parent, id, description);
                }
            }
        }

        /// <summary>
        /// Like addNodeFamily, but finds the parent by IdFamily instead of by reference and sets
        /// the new node's IsSelected from selected. Because outer loops continue after a nested
        /// match, every separate branch holding a node with IdFamily nodeId gets its own new child.
        /// </summary>
        public void AddNode(int nodeId, int id, string description, bool selected)
        {
            foreach (Node node in Nodes)
            {
                if (node.IdFamily == nodeId)
                {
                    Node noderoot = new Node(id, description);
                    if (selected == true)
                        noderoot.IsSelected = true;
                    else
                        noderoot.IsSelected = false;
                    node.Children.Add(noderoot);
                    node.IsExpanded = true;
                    break;
                }
                else if (node.Children.Count != 0)
                {
                    TravelParent(node.Children, nodeId, id, description, selected);
                }
            }
        }

        /// <summary>
        /// Recursive step for AddNode; it stops at the first match within one sibling list and
        /// descends only into non-matching nodes.
        /// </summary>
        private void TravelParent(ObservableCollection<Node> children, int nodeId, int id, string description, bool selected)
        {
            foreach (Node node in children)
            {
                if (node.IdFamily == nodeId)
                {
                    Node noderoot = new Node(id, description);
                    if (selected == true)
                        noderoot.IsSelected = true;
                    else
                        noderoot.IsSelected = false;
                    node.Children.Add(noderoot);
                    node.IsExpanded = true;
                    break;
                }
                else if (node.Children.Count != 0)
                {
                    TravelParent(node.Children, nodeId, id, description, selected);
                }
            }
        }

        /// <summary>
        /// Selects and expands the node with IdFamily nodeId, following the same search as AddNode.
        /// This code does not expand the match's ancestors.
        /// </summary>
        public void SelectNode(int nodeId)
        {
            foreach (Node node in Nodes)
            {
                if (node.IdFamily == nodeId)
                {
                    node.IsSelected = true;
                    node.IsExpanded = true;
                    break;
                }
                else if (node.Children.Count != 0)
                {
                    TravelParentSelectNode(node.Children, nodeId);
                }
            }
        }

        /// <summary>
        /// Recursive step for SelectNode, with the same match-then-descend rule.
        /// </summary>
        private void TravelParentSelectNode(ObservableCollection<Node> children, int nodeId)
        {
            foreach (Node node in children)
            {
                if (node.IdFamily == nodeId)
                {
                    node.IsSelected = true;
                    node.IsExpanded = true;
                    break;
                }
                else if (node.Children.Count != 0)
                {
                    TravelParentSelectNode(node.Children, nodeId);
                }
            }
        }

        /// <summary>
        /// Removes nodeFamily by reference from whichever collection holds it, taking its subtree
        /// with it. Nothing happens if the node is not in the tree.
        /// </summary>
        public void removeNodeFamily(Node nodeFamily)
        {
            foreach (Node node in Nodes)
            {
                if (node == nodeFamily)
                {
                    // The break right after Remove is required: continuing a foreach over a
                    // collection that was just modified would throw InvalidOperationException on
                    // the next step.
                    Nodes.Remove(node);
                    break;
                }
                else if (node.Children.Count != 0)
                {
                    removeChildrenNodeFamily(node.Children, nodeFamily);
                }
            }
        }

        /// <summary>
        /// Removes from the list being enumerated and then breaks at once, for the same reason as
        /// above; the callers' loops continue over their own, unmodified lists.
        /// </summary>
        private void removeChildrenNodeFamily(ObservableCollection<Node> children, Node nodeFamily)
        {
            foreach (Node node in children)
            {
                if (node == nodeFamily)
                {
                    children.Remove(node);
                    break;
                }
                else if (node.Children.Count != 0)
                {
                    removeChildrenNodeFamily(node.Children, nodeFamily);
                }
            }
        }

        /// <summary>
        /// Builds a scale-section tree from the global item groups under a disabled translated
        /// root. Top-level groups are those with IdParent 0. Each group node is disabled, and each
        /// group whose Id is a key in dicItemGroups also gets its PLU items as enabled leaves.
        /// Appends to Nodes without clearing.
        /// </summary>
        public ObservableCollection<Node> BuilderTreeFamiliesScaleSection(Dictionary<int, string> dicItemGroups)
        {
            Node root = new Node(0, Language.Translate(30317));
            root.IsEnable = false;
            Nodes.Add(root);

            foreach (ItemGroupBE iGroup in GlobalVars.GlobalListItemGroups)
            {
                if (iGroup.IdParent == 0)
                {
                    Node ItemGroupNode = new Node(iGroup.Id, iGroup.Description);
                    ItemGroupNode.IsEnable = false;
                    root.Children.Add(ItemGroupNode);
                    // Items are added before subgroups, so within a group the item leaves come
                    // first.
                    if (dicItemGroups.ContainsKey(iGroup.Id))
                    {
                        AddItemsToNode(ItemGroupNode, iGroup.Id);
                    }
                    // Subgroups are added for every group, whether or not it is in the dictionary,
                    // so the group structure is always complete.
                    AddSubItemGroups(ItemGroupNode, dicItemGroups);
                }
            }

            return Nodes;
        }

        /// <summary>
        /// Rescans the whole global group list at each level, attaching groups whose IdParent
        /// equals the current node's IdFamily and recursing into each one.
        /// </summary>
        private void AddSubItemGroups(Node current, Dictionary<int, string> dicItemGroups)
        {
            foreach (ItemGroupBE iGroup in GlobalVars.GlobalListItemGroups)
            {
                if (iGroup.IdParent == current.IdFamily)
                {
                    Node ItemGroupNode = new Node(iGroup.Id, iGroup.Description);
                    ItemGroupNode.IsEnable = false;
                    current.Children.Add(ItemGroupNode);
                    if (dicItemGroups.ContainsKey(iGroup.Id))
                    {
                        AddItemsToNode(ItemGroupNode, iGroup.Id);
                    }
                    AddSubItemGroups(ItemGroupNode, dicItemGroups);
                }
            }
        }

        /// <summary>
        /// Looks up every item in the global list whose GroupId matches, and adds only those with a
        /// positive PLU, keyed by the PLU as text: an item with PLU 42 gets key "42". Items with
        /// PLU 0 or below are left out.
        /// </summary>
        private void AddItemsToNode(Node current, int itemGroupId)
        {
            List<ItemBE> tempListItems = GlobalVars.GlobalListItemBE.FindAll(x => x.GroupId == itemGroupId);
            foreach (ItemBE tempItem in tempListItems)
            {
                if (tempItem.PLU > 0)
                {
                    Node ItemGroupNode = new Node(tempItem.PLU.ToString(), tempItem.Description);
                    ItemGroupNode.IsEnable = true;
                    current.Children.Add(ItemGroupNode);
                }
            }
        }

        /// <summary>
        /// Adds one root per store number, and under it each terminal whose IdShop equals that
        /// store. A store with no terminals still gets an empty root, and terminals whose shop is
        /// not listed are left out. Appends without clearing Nodes.
        /// </summary>
        public ObservableCollection<Node> BuilderTreeCampaign(List<int> listStores, List<TerminalIdentification> listTerminals)
        {
            foreach (var store in listStores)
            {
                // Every store root uses id 0, and its caption is the translated text followed
                // directly by the number: store 3 gives the translated text with "3" appended.
                Node root = new Node(0, Language.Translate(30318) + store.ToString());
                Nodes.Add(root);
                foreach (var item in listTerminals)
                {
                    if (item.IdShop == store)
                    {
                        Node terminal = new Node(item.Id, item.Description);
                        terminal.Parent.Add(root);
                        root.Children.Add(terminal);
                    }
                }
            }

            return Nodes;
        }

        /// <summary>
        /// Builds an account-category tree under one translated root. Categories with IdParent 0
        /// are top level, and the rest hang under the category whose id they name. Appends without
        /// clearing Nodes.
        /// </summary>
        public ObservableCollection<Node> BuilderTreeAccountCategories(List<AccountCategoriesBE> listAccountCategories)
        {
            Node root = new Node(0, Language.Translate(30537));
            Nodes.Add(root);

            foreach (AccountCategoriesBE item in listAccountCategories)
            {
                if (item.IdParent == 0)
                {
                    Node noderoot = new Node(item.Id, item.Name);
                    root.Children.Add(noderoot);
                    addSubAccountCategories(noderoot, listAccountCategories);
                }
            }

            return Nodes;
        }

        /// <summary>
        /// Each level rescans the whole list for items whose IdParent equals the current node's
        /// IdFamily, so an item that names itself as parent would recurse without end.
        /// </summary>
        private void addSubAccountCategories(Node current, List<AccountCategoriesBE> items)
        {
            foreach (AccountCategoriesBE item in items)
            {
                if (item.IdParent == current.IdFamily)
                {
                    Node noderoot = new Node(item.Id, item.Name);
                    current.Children.Add(noderoot);
                    addSubAccountCategories(noderoot, items);
                }
            }
        }

        /// <summary>
        /// Builds an outer node with id -1 holding a fixed system folder with id 0. Directories
        /// with IdParent -1 sit directly under the outer node, those with IdParent 0 under the
        /// system folder, and deeper ones are attached by the recursive overload. Both fixed
        /// captions are literal text, not translated. Appends without clearing Nodes.
        /// </summary>
        public ObservableCollection<Node> BuilderTreeDigitalArchiveDirectory(List<DigitalArchiveDirectory> listDigitalArchiveDirectory)
        {
            //Adicionar Nó Principal XD
            Node rootXD = new Node(-1, "XD - Gestão Comercial");
            Nodes.Add(rootXD);
            //Adicionar Nó de Sistema
            Node rootSystem = new Node(0, "Pasta de Sistema");
            rootXD.Children.Add(rootSystem);

            foreach (DigitalArchiveDirectory item in listDigitalArchiveDirectory)
            {
                // A directory whose IdParent is any other value is not placed here; it appears
                // only if the recursion reaches its parent.
                if (item.IdParent == -1)
                {
                    Node noderoot = new Node(item.Id, item.Caption);
                    rootXD.Children.Add(noderoot);
                    addSubAccountCategories(noderoot, listDigitalArchiveDirectory);
                }
                else if (item.IdParent == 0)
                {
                    Node noderoot = new Node(item.Id, item.Caption);
                    rootSystem.Children.Add(noderoot);
                    addSubAccountCategories(noderoot, listDigitalArchiveDirectory);
                }
            }

            return Nodes;
        }

        /// <summary>
        /// Overload of the account-category step for archive directories, matching children through
        /// IdParent against the current node's IdFamily in the same way.
        /// </summary>
        private void addSubAccountCategories(Node current, List<DigitalArchiveDirectory> listDigitalArchiveDirectory)
        {
            foreach (DigitalArchiveDirectory item in listDigitalArchiveDirectory)
            {
                if (item.IdParent == current.IdFamily)
                {
                    Node noderoot = new Node(item.Id, item.Caption);
                    current.Children.Add(noderoot);
                    addSubAccountCategories(noderoot, listDigitalArchiveDirectory);
                }
            }
        }

        /// <summary>
        /// Recomputes every parent's check state from its descendants across all the given roots.
        /// Leaves keep the values they already have.
        /// </summary>
        public static void CheckNodes(ObservableCollection<Node> list)
        {
            foreach (Node item in list)
            {
                CheckNode(item);
            }
        }

        /// <summary>
        /// Works post-order: each child is settled before it is read, so a grandparent sees its
        /// children's already-combined values.
        /// </summary>
        private static void CheckNode(Node node)
        {
            // A node with null or empty Children is a leaf and keeps its own IsChecked.
            if (node.Children != null && node.Children.Count > 0)
            {
                bool checkUnknown = false, checkTrue = false, checkFalse = false;

                foreach (Node item in node.Children)
                {
                    CheckNode(item);

                    if (item.IsChecked == null)
                        checkUnknown = true;
                    else if (item.IsChecked == true)
                        checkTrue = true;
                    else if (item.IsChecked == false)
                        checkFalse = true;
                }

                // Any undetermined child, or a mix of checked and unchecked children, makes the
                // parent undetermined; otherwise the parent takes the common value. Children true
                // and true give true, true and false give null, and false and null give null.
                if (checkUnknown || (checkTrue && checkFalse))
                    node.IsChecked = null;
                else if (checkTrue)
                    node.IsChecked = true;
                else if (checkFalse)
                    node.IsChecked = false;
            }
        }
    }
}
