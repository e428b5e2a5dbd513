/*
 * Creates WebView2 controls for the welcome page and turns clicks on special action links into
 * in-app actions. Custom loads a given address, and GC picks a local HTML file by language and
 * licence settings. Both store the menu in a shared static field, so the last call's menu is used
 * for all command links. Both also hook NavigationStarting once the control loads.
 * HandleNavigation lets ordinary and file navigations through. For links under the action prefix,
 * it cancels the navigation and reads the path segments to open a view, run a menu command, open
 * an entity link or use the scheduler.
 */
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System;
using System.Linq;
using System.Windows;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.License;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.CustomControls
{


    public static class WelcomeWebBrowser
    {

        /// <summary>
        /// Shared by both factory methods and read by the COMMANDID branch. Each call to Custom or
        /// GC overwrites it.
        /// </summary>
        static RalnoRa.Framework.MenuGroups _menu;

        public static WebView2 Custom(string url, RalnoRa.Framework.MenuGroups menu)
        {
            _menu = menu;
            // The URL is kept in Tag as well as being loaded as the Source.
            WebView2 wb = new WebView2 { Name = "WebBrowserGC", Tag = url, AllowDrop = false };
            // Initialize the WebView2 environment
            wb.EnsureCoreWebView2Async();
            // Loaded can fire more than once, for example when the control is re-parented.
            // Removing the handler before adding it keeps a single subscription, so one click is
            // not handled twice.
            wb.Loaded += (a, b) =>
            {
                wb.Visibility = Visibility.Visible;

                wb.NavigationStarting -= Custom_WebBrowser_Navigating;
                wb.NavigationStarting += Custom_WebBrowser_Navigating;

            };
            wb.Source = new Uri(url);
            return wb;
        }
        public static void Custom_WebBrowser_Navigating(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            HandleNavigation(sender, ref e);
        }
        /// <summary>
        /// Navigations are filtered in order: a null URI, then file URIs (so the local welcome page
        /// itself can load), then anything outside the action prefix. All of these proceed
        /// untouched. Only action links are cancelled and handled here.
        /// </summary>
        private static void HandleNavigation(object sender, ref CoreWebView2NavigationStartingEventArgs e)
        {
            if (e.Uri == null)
            {
                return;
            }

            if (e.Uri.StartsWith("file://"))
            {
                return;
            }

            if (!e.Uri.StartsWith("http://www.welcome-actions.example/execute/"))
            {
                return;
            }

            e.Cancel = true;

            // The rest of the path is split on '/'. For example, a link ending in
            // "SalesDocument/gt" gives ["SalesDocument", "gt"], and the first segment is matched
            // case-insensitively through ToUpper.
            string[] param = e.Uri.Replace("http://www.welcome-actions.example/execute/", "").Split('/');
            ViewFactory view = null;
            ViewModelBase viewModel = null;
            switch (param[0].ToUpper())
            {
                case "ITEMGROUP":
                    view = ViewFactoryService.GetService(typeof(FamiliesViewModel));
                    viewModel = new FamiliesViewModel();
                    break;
                case "ITEM":
                    view = ViewFactoryService.GetService(typeof(ItemViewModel));
                    viewModel = new ItemViewModel();
                    break;
                case "CUSTOMER":
                    view = ViewFactoryService.GetService(typeof(CustomerViewModel));
                    viewModel = new CustomerViewModel();
                    break;
                case "XDFREE01":
                    view = ViewFactoryService.GetService(typeof(XDfreeViewModel01));
                    viewModel = new XDfreeViewModel01();
                    break;
                case "INVOICE":
                    // GetSaleViewModel fills view and viewModel only when the user has the sales
                    // permissions. Otherwise both stay null, and nothing opens after the error
                    // message.
                    GetSaleViewModel("FT", ref viewModel, ref view);
                    break;
                case "SALESDOCUMENT":
                    string nature = "FT";
                    // A missing or empty second segment falls back to "FT". A given nature is
                    // upper-cased, so "gt" becomes "GT".
                    if (param.Length > 1 && !string.IsNullOrEmpty(param[1]))
                    {
                        nature = param[1].ToUpper();
                    }
                    GetSaleViewModel(nature, ref viewModel, ref view);
                    break;
                case "MOVEMENTOFGOODS":
                    GetSaleViewModel("GT", ref viewModel, ref view);
                    break;
                case "RECEIPT":
                    view = ViewFactoryService.GetService(typeof(ReceiptDocumentViewModel));
                    viewModel = new ReceiptDocumentViewModel("RE");
                    break;
                case "SPREADSHEETVIEWMODEL":
                    view = ViewFactoryService.GetService(typeof(RalnoRa.ViewModel.SpreadSheetViewModel));
                    viewModel = new RalnoRa.ViewModel.SpreadSheetViewModel();
                    break;
                case "CRMVIEWMODEL":
                    view = ViewFactoryService.GetService(typeof(CrmViewModel));
                    viewModel = new CrmViewModel();
                    break;
                case "CRMSUMMARYVIEWMODEL":
                    view = ViewFactoryService.GetService(typeof(CrmSummaryViewModel));
                    viewModel = new CrmSummaryViewModel();
                    break;
                case "REPORTVIEWMODEL":

                    view = ViewFactoryService.GetService(typeof(ReportViewModel));

                    // The second segment names the report and is compared case-sensitively. A name
                    // not listed here leaves reportType null, and that null is passed to
                    // ReportViewModel unchanged.
                    Type reportType = null;
                    if (param[1] == "CustomerAccountReport")
                    {
                        reportType = typeof(CustomerAccountReport);
                    }
                    else if (param[1] == "TopCustomersReport")
                    {
                        reportType = typeof(TopCustomersReport);
                    }
                    else if (param[1] == "CustomerDueDocumentsReport")
                    {
                        reportType = typeof(CustomerDueDocumentsReport);
                    }
                    else if (param[1] == "IssuedSalesReport")
                    {
                        reportType = typeof(IssuedSalesReport);
                    }
                    else if (param[1] == "TotalSalesByEntityReport")
                    {
                        reportType = typeof(TotalSalesByEntityReport);
                    }
                    else if (param[1] == "CustomerAgeBalanceReport")
                    {
                        reportType = typeof(CustomerAgeBalanceReport);
                    }
                    viewModel = new ReportViewModel(reportType);
                    break;
                case "PIVOTREPORTVIEWMODEL":

                    view = ViewFactoryService.GetService(typeof(PivotReportViewModel));

                    // Same pattern as the report branch. Only the three listed names map to a
                    // pivot report type, and anything else passes null.
                    Type pivotReportType = null;
                    if (param[1] == "CustomerSalesByMonthReport")
                    {
                        pivotReportType = typeof(CustomerSalesByMonthReport);
                    }
                    else if (param[1] == "ItemGroupSalesByMonthReport")
                    {
                        pivotReportType = typeof(ItemGroupSalesByMonthReport);
                    }
                    else if (param[1] == "SalesBySalesmanReport")
                    {
                        pivotReportType = typeof(SalesBySalesmanReport);
                    }
                    viewModel = new PivotReportViewModel(pivotReportType);
                    break;
                case "COMMANDID":

                    // The second segment is a button identifier looked up in the menu stored by
                    // the last factory call. The command runs only if the button exists and the
                    // current user holds its action permission. Each failure shows its own
                    // message.
                    MenuButton button = _menu.FindButton(param[1]);
                    if (button != null)
                    {
                        if (SystemSettings.CurrentUser.CheckActionPermission(button.CommandID))
                        {
                            CommandBroker.Execute(button.CommandID, button.CommandParameter);
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Error, Language.Translate(35858), Language.Translate(32374));
                        }
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Error, Language.Translate(35858), Language.Translate(41296));
                    }

                    break;
                case "ENTITYLINK":

                    // Everything after the entity-link prefix is passed on, including any further
                    // slashes. This keeps values such as "EntityType=...&Key=..." intact, unlike
                    // the split param array. The prefix length is used, so the case of the segment
                    // in the link does not matter.
                    int count = "http://www.welcome-actions.example/execute/Entitylink/".Length;
                    HandleEntityLink(e.Uri.Substring(count));

                    Console.WriteLine("NAVIGATING");
                    break;
                case "SHOWSCHEDULER":
                    ((MainWindow)System.Windows.Application.Current.MainWindow).ShowScheduler();
                    break;
                case "NEWAPPOINTMENT":
                    ((System.Windows.Application.Current.MainWindow as MainWindow).
                        SchedulerContainer.Content as RalnoRa.UI.Views.SchedulerView)
                        .NewAppointment();
                    break;
                default:                    
                    break;
            }

            // Only branches that chose a view factory reach this point. Command, entity-link and
            // scheduler links finish inside the switch, as does a sales link refused for lack of
            // permission.
            if (view != null)
            {
                // If the view model's ViewId is cached, ViewHelper shows it instead of the
                // factory. Sales documents go through ShowSaleDocumentView with their nature, and
                // everything else is shown by view model type.
                if (ViewHelper.CachedViews.ContainsKey(viewModel.ViewId))
                {
                    RalnoRa.Utils.ViewHelper viewHelper = new RalnoRa.Utils.ViewHelper();

                    if (viewModel is SalesDocumentViewModel)
                    {
                        SalesDocumentViewModel vm = (SalesDocumentViewModel)viewModel;
                        viewHelper.ShowSaleDocumentView(vm.NatureKeyId, vm);
                        return;
                    }
                    viewHelper.ShowView(new RalnoRa.Framework.CommandParameter(viewModel.GetType()));
                    return;
                }

                //check view multiple instances or alredy exists ShowView instead of new view
                if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !view.ViewManager.ViewExists(viewModel.ViewId))
                {
                    view.CreateOrAppendView(viewModel).Show();
                    return;
                }

                view.ViewManager.ShowView(viewModel.ViewId, null);
            }
        }

        /// <summary>
        /// The user needs both the nature-specific permission and the general one. For nature "FT",
        /// these are "SaleDocumentFT" and "SaleDocument". With ShowDocumentsByNature the nature
        /// goes to the constructor. Otherwise a general view model gets the nature through
        /// SetNatureKeyId.
        /// </summary>
        private static void GetSaleViewModel(string nature, ref ViewModelBase vm, ref ViewFactory f)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission("SaleDocument" + nature) && SystemSettings.CurrentUser.CheckActionPermission("SaleDocument"))
            {
                f = ViewFactoryService.GetService(typeof(SalesDocumentViewModel));
                if (SystemSettings.CurrentUser.Preferences.ShowDocumentsByNature)
                {
                    vm = new SalesDocumentViewModel(EDocumentType.FinancialDocument, nature);
                    return;
                }
                else
                {
                    SalesDocumentViewModel viewModel = new SalesDocumentViewModel(EDocumentType.FinancialDocument);
                    viewModel.SetNatureKeyId(nature, StockFlow.NotApply, true);
                    vm = viewModel;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Error, Language.Translate(35858), Language.Translate(32374));
            }
        }

        /// <summary>
        /// A command of length 13 or 8 is treated as a barcode. Anything else is read as
        /// '&amp;'-separated name=value pairs, where EntityType and Key are matched
        /// case-insensitively and other names are ignored. The entity opens only when both a type
        /// and a key were found. Any exception is caught, so a malformed link opens nothing.
        /// </summary>
        private static void HandleEntityLink(string command)
        {
            try
            {
                Type entityType = null;
                object key = null;
                if (command.Length == 13 || command.Length == 8)
                {
                    entityType = ParseBarcode(command, out key);

                }
                else
                {
                    string[] parameters = command.Split('&');
                    foreach (var item in parameters)
                    {
                        string[] split = item.Split('=');
                        if (split[0].Equals("EntityType", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string name = split[1];

                            // A bare name is qualified with the entities namespace and assembly,
                            // e.g. "Customer" becomes "RalnoRa.Entities.Customer, RalnoRa.NET".
                            // Names with a dot are used as given. An unknown name makes
                            // Type.GetType return null, so nothing opens.
                            if (!name.Contains("."))
                            {
                                name = string.Format("RalnoRa.Entities.{0}, RalnoRa.NET", name);
                            }
                            entityType = Type.GetType(name);
                        }
                        else if (split[0].Equals("Key", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Only "%20" is decoded, so a key of "ABC%20D" becomes "ABC D", while
                            // other percent escapes stay as written.
                            key = split[1].Replace("%20", " ");
                        }
                    }
                }
                if (entityType != null && key != null)
                {
                    RalnoRa.GC.Utils.RequestNavigate.ShowEntityLink(entityType, key, true);
                }
            }
            catch (Exception e)
            { }
        }

        /// <summary>
        /// Maps a barcode to an entity type and key by its length and leading digits, checked in
        /// order. Thirteen digits starting with 1 or 5–9 is a document barcode, and prefixes 21–25
        /// are entity, extra-data or user barcodes. A leading '3' of either length is a
        /// service-order barcode, and otherwise the item barcode dictionary is searched. Returns
        /// null when nothing matches.
        /// </summary>
        private static Type ParseBarcode(string command, out object keyid)
        {
            keyid = null;
            Type entityType = null;
            // document barcode
            if (command.Length == 13 && (command[0] == '1' || command[0] == '9' || command[0] == '8' || command[0] == '7' || command[0] == '6' || command[0] == '5'))
            {
                DocumentIdentifier documetKey;
                if (BarcodeGenerator.ParseDocumentBarcode(command, out documetKey))
                {
                    keyid = documetKey;
                    entityType = typeof(ItemTransactionDocument);
                }
            }
            else if (command.Length == 13 && command.Substring(0, 2) == "21")
            {
                entityType = typeof(Entity);
                int id = 0;

                // Characters 2 to 11 hold the numeric id, and the last character is excluded. The
                // id is then looked up in the global entity list to get the entity's key.
                if (int.TryParse(command.Substring(2, 10), out id))
                {
                    Entity entity = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.Id == id);
                    if (entity != null)
                    {
                        keyid = entity.KeyId;
                    }
                }
            }
            else if (command.Length == 13 && command.Substring(0, 2) == "22")
            {
                // These three prefixes set only the type. The fallback below supplies the key from
                // the digits, so "2200000000427" yields key 42.
                entityType = typeof(RalnoRa.Entities.XDfree01);
            }
            else if (command.Length == 13 && command.Substring(0, 2) == "23")
            {
                entityType = typeof(RalnoRa.Entities.XDfree02);
            }
            else if (command.Length == 13 && command.Substring(0, 2) == "24")
            {
                entityType = typeof(RalnoRa.Entities.XDfree03);
            }
            else if (command.Length == 13 && command.Substring(0, 2) == "25")
            {
                entityType = typeof(UserBE);
                int id = 0;

                if (int.TryParse(command.Substring(2, 10), out id))
                {
                    keyid = id;
                }
            }
            else if (command[0] == '3')
            {
                DocumentIdentifier documetKey;
                if (BarcodeGenerator.ParseDocumentBarcode(command, out documetKey))
                {
                    keyid = documetKey;
                    entityType = typeof(ServiceOrder);
                }
            }
            else if (GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(command))
            {
                ItemBarcodeBE barcode = GlobalVars.GlobalDictionaryItemBarcodes[command];
                keyid = barcode.ItemKeyId;
                entityType = typeof(ItemBE);
            }

            // When a type was found but no key, the ten digits after the prefix become the key.
            // For a "21" barcode whose id is not in the entity list, the key becomes the numeric
            // id itself.
            if (entityType != null && keyid == null)
            {
                int result = 0;

                if (int.TryParse(command.Substring(2, 10), out result))
                {
                    keyid = result;
                }
            }

            return entityType;

        }

        /// <summary>
        /// Loads the local welcome page instead of a remote address and hooks the same action-link
        /// handling as Custom.
        /// </summary>
        public static WebView2 GC(RalnoRa.Framework.MenuGroups menu)
        {
            _menu = menu;
            WebView2 GC_WebBrowser = new WebView2 { Name = "WebBrowserGC", Tag = "GC" };
            // Initialize the WebView2 environment
            GC_WebBrowser.EnsureCoreWebView2Async();

            GC_WebBrowser.Loaded += (a, b) =>
            {
                GC_WebBrowser.Visibility = Visibility.Visible;

                GC_WebBrowser.NavigationStarting -= WebBrowser_Navigating;
                GC_WebBrowser.NavigationStarting += WebBrowser_Navigating;

            };
            // The path is relative to the process's current directory. A folder named after the
            // configured language is used when it exists, otherwise the "pt" folder.
            string dir = "../../Resources/";
            if (System.IO.Directory.Exists(dir + IniFile.Lang))
            {
                dir = dir + IniFile.Lang + "/welcome/";
            }
            else
            {
                dir += "pt/welcome/";
            }
            // The page checks run in sequence, and each match overrides the earlier choice. The
            // default welcome.html is replaced by welcome-auto.html when BusinessArea is 1, then
            // by welcome2.html for programs other than Premium and ERP, and last by the
            // country-and-line specific page.
            string documentDirectory = System.IO.Path.GetFullPath(dir + "welcome.html");
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea == 1)
            {
                documentDirectory = System.IO.Path.GetFullPath(dir + "welcome-auto.html");
            }
            if (SolroMex.XDProgram != XDProg.Premium && SolroMex.XDProgram != XDProg.ERP)
            {
                documentDirectory = System.IO.Path.GetFullPath(dir + "welcome2.html");
            }
            if (SolroMex.ClientCountryCode == 244 && SolroMex.XDProgramLine == XDProgLine.Office)
            {
                documentDirectory = System.IO.Path.GetFullPath(dir + "welcome_Palanca.html");
            }
            // Loading through a file URI lets this navigation pass HandleNavigation's file check
            // untouched.
            GC_WebBrowser.Source = new Uri("file://" + documentDirectory);
            return GC_WebBrowser;
        }

        private static void WebBrowser_Navigating(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            HandleNavigation(sender, ref e);
        }

    }
}
