/*
 * Shows a modal, undecorated configuration window whose content is a grid of buttons in titled
 * sections; most buttons open a configuration window for one area. The constructor builds the
 * frame through BaseBuild. For each section it takes the ButtonInfo list from one of the
 * Build*Buttons methods and hands it to BuildTable, which places the entries four per row and
 * wires each click to the entry's BasicCommand. The entries' condition lambdas check the current
 * user's permissions, licence modules, program type, database type and the offline flag, and they
 * run once while the grid is built. Opening a child window hides the grid until that child is
 * destroyed. Closing this window notifies terminals, destroys the window and then reloads several
 * pieces of global state.
 */
using Gtk;
using static XRest.SkinUtilsUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using XRest;
using XRest.ViewModel;
using XRest.UI_Dialog;
using XRest.UI_Widget;
using XRest.UI_Forms;
using XRest.UI_Forms.Robots;

namespace XRest
{
    /// <summary>
    /// Top-level window made modal and transient for the window passed in. All content lives in
    /// _baseBox, placed inside a Fixed that has the scaled 1024 by 768 design size.
    /// </summary>
    public class ConfigUI : Gtk.Window
    {
        /// <summary>
        /// Root container for both button columns and the bottom strip. It is hidden while a child
        /// configuration window is open and shown again from that child's Destroyed handler, see
        /// ArmWindowDestroyed.
        /// </summary>
        private readonly VBox _baseBox;
        /// <summary>
        /// Design size in unscaled units. Every use passes it through ViewUtils.scale or
        /// ViewUtils.scaleHeight, so the window, the Fixed and _baseBox all get the same request.
        /// </summary>
        private const int Width = 1024;
        private const int Height = 768;
        /// <summary>
        /// Unscaled size of each grid button, applied in BuildTable through the same ViewUtils
        /// scaling as the window.
        /// </summary>
        private const int ButtonWidth = 110;
        private const int ButtonHeight = 55;

        /// <summary>
        /// Builds everything synchronously: the frame, then the bottom strip, then the sections,
        /// then ShowAll. Button conditions are evaluated during this call, so permission, licence
        /// or offline changes made while the window is open do not change the grid.
        /// </summary>
        public ConfigUI(Window parent) : base(WindowType.Toplevel)
        {
            var mainFix = BaseBuild(parent);

            // BorderWidth 15 insets the content from the window edge. The box gets the same scaled
            // size as the Fixed and sits at its origin.
            _baseBox = new VBox();
            _baseBox.BorderWidth = 15;
            _baseBox.SetSizeRequest(ViewUtils.scale(Width), ViewUtils.scaleHeight(Height));
            mainFix.Put(_baseBox, 0, 0);

            // generalBox expands to take the spare height, while topBox is packed after it without
            // expanding. Despite its name, the licence text and close button therefore end up in a
            // strip below the button grid.
            var generalBox = new HBox();
            _baseBox.PackStart(generalBox, true, true, 0);
            var topBox = new HBox();
            _baseBox.PackStart(topBox, false, false, 0);

            // LabelProp at once replaces the text given to the constructor, appending the client's
            // commercial name to the translated text. Yalign 1 keeps the text on the bottom edge,
            // in line with the close button.
            var licenseText = new Label(Language.Translate(4241))
            {
                LabelProp = $"{Language.Translate(4241)} {SolroMex.ClientComercialName}",
                Xalign = 0,
                Yalign = 1
            };
            Font.SetLabelFont(licenseText, false, Font.FontSize.H3);

            // The close button's Clicked handler runs the post-configuration sequence in
            // OnButtonCloseClicked before and after destroying this window.
            var closeButton = new XDctrButtonWT(ButtonType.Close);
            closeButton.HeightRequest = ViewUtils.scaleHeight(45);
            closeButton.CanFocus = true;
            closeButton.Name = "buttonClose";
            closeButton.Clicked += OnButtonCloseClicked;

            topBox.PackStart(licenseText, true, true, 5);
            topBox.PackEnd(closeButton, false, false, 0);
            // leftBox holds the base tables, documents and terminal sections; rightBox holds the
            // system, club and other sections. Both are packed with expand but without fill, so
            // each keeps its natural width inside its half.
            var leftBox = new VBox();
            generalBox.PackStart(leftBox, true, false, 0);
            var rightBox = new VBox();
            generalBox.PackEnd(rightBox, true, false, 0);

            // Finds the employee whose Id equals GlobalEmployeeNumber. The permission lambdas
            // built below capture this reference and call methods on it when they run, so they
            // throw if Find returns null.
            UserBE currentUser = GlobalVars.GlobalListEmployee.Find(o => o.Id == GlobalVars.GlobalEmployeeNumber);

            var baseTableLabel = BuildLabel(Language.Translate(1051));
            leftBox.PackStart(baseTableLabel, false, false, 0);
            // Each section table is created with a row count and four columns, and BuildTable
            // attaches the visible buttons in reading order. This section has 18 entries:
            // Math.Ceiling(18 / 4.0) = 5 rows, the 5 requested here.
            var baseTableTable = new Table(5, 4, false);
            leftBox.PackStart(baseTableTable, true, true, 0);
            var baseTableButtons = BuildBaseTableButtons(currentUser);
            BuildTable(baseTableButtons, baseTableTable);

            var documentsAndSeriesLabel = BuildLabel(Language.Translate(1063));
            leftBox.PackStart(documentsAndSeriesLabel, false, false, 0);
            var documentsAndSeriesTable = new Table(1, 4, false);
            leftBox.PackStart(documentsAndSeriesTable, true, true, 0);
            var documentsAndSeriesButtons = BuildDocAndSeriesButtons(currentUser);
            BuildTable(documentsAndSeriesButtons, documentsAndSeriesTable);

            var terminalLabel = BuildLabel(Language.Translate(1067));
            leftBox.PackStart(terminalLabel, false, false, 0);
            var terminalTable = new Table(2, 4, false);
            leftBox.PackStart(terminalTable, true, true, 0);
            var terminalButtons = BuildTerminalButtons(currentUser);
            BuildTable(terminalButtons, terminalTable);

            var systemLabel = BuildLabel(Language.Translate(1060));
            rightBox.PackStart(systemLabel, false, false, 0);
            var systemTable = new Table(4, 4, false);
            rightBox.PackStart(systemTable, true, true, 0);
            var systemButtons = BuildSystemButtons(currentUser);
            BuildTable(systemButtons, systemTable);


            // The club section is built only for the Disko program. The terminal section carries
            // its own happy hour and function password entries, conditioned on Restaurant and on
            // not being Disko, so these appear in the club section under Disko and in the terminal
            // section otherwise.
            if (SolroMex.XDProgram == XDProg.Disko)
            {
                var clublabel = BuildLabel(Language.Translate(1075));
                rightBox.PackStart(clublabel, false, false, 0);
                var clubTable = new Table(2, 4, false);
                rightBox.PackStart(clubTable, true, true, 0);
                var clubButtons = BuildClubButtons(currentUser);
                BuildTable(clubButtons, clubTable);
            }

            // The other section is always built and goes last in the right column, below system
            // and, for Disko, below the club section.
            var otherLabel = BuildLabel(Language.Translate(1071));
            rightBox.PackStart(otherLabel, false, false, 0);
            var otherTable = new Table(2, 4, false);
            rightBox.PackStart(otherTable, true, true, 0);
            var otherButtons = BuildOthersButtons(currentUser);
            BuildTable(otherButtons, otherTable);

            // ShowAll shows every widget attached so far. BuildTable never attached the buttons of
            // hidden entries, so they stay out of the window.
            ShowAll();
        }

        #region Initialization

        /// <summary>
        /// Sets this window up as an undecorated modal dialog, centred on and transient for the
        /// parent. It then creates the Fixed that fills the window and returns it, so the
        /// constructor can place _baseBox at its origin.
        /// </summary>
        private Fixed BaseBuild(Window parent)
        {
            Decorated = false;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            TransientFor = parent;

            WidthRequest = ViewUtils.scale(Width);
            HeightRequest = ViewUtils.scaleHeight(Height);

            WindowPosition = WindowPosition.CenterOnParent;
            Title = Language.Translate(1050);
            // The comparison trims and upper-cases ScreenMode first, so a value such as "
            // fullscreen " also goes full screen. Any other value keeps the scaled window size.
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
                Fullscreen();

            // The Fixed gets the same scaled size as the window, and
            // Background.SetFixedBackgroundColor paints it before it becomes the window's single
            // child.
            Fixed _mainFix = new Fixed();
            _mainFix.WidthRequest = ViewUtils.scale(Width);
            _mainFix.HeightRequest = ViewUtils.scaleHeight(Height);

            Background.SetFixedBackgroundColor(_mainFix, ViewUtils.scale(Width), ViewUtils.scaleHeight(Height));
            Add(_mainFix);
            return _mainFix;
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Entries for the other section, in display order. Each ButtonInfo takes a label, a
        /// BasicCommand wrapping a handler and two condition lambdas. The first mostly checks
        /// database type, country code, GDPR state or a licence module; the second checks the
        /// offline flag and the user's rights. Brazil fiscal and PixConfig require a supervisor
        /// rather than a named permission. RGPD needs the ConsentmentRequest permission in both
        /// lambdas, and E-mail is unconditional.
        /// </summary>
        private List<ButtonInfo> BuildOthersButtons(UserBE currentUser)
        {
            return new List<ButtonInfo>
            {
                new ButtonInfo(
                    Language.Translate(1077), // Language.Translate(1077)
                    new BasicCommand(OnButtonLicenseClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_other_license")),
                new ButtonInfo(
                    Language.Translate(12299), // Language.Translate(12299)
                    new BasicCommand(OnButtonSyvoVansClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_other_syvovans")),
                new ButtonInfo(
                    Language.Translate(13534), // Language.Translate(13534)
                    new BasicCommand(OnButtonDokEditClicked),
                    () => true,
                    () => currentUser.CheckActionPermission("xdpos_config_other_dokeditor")),
                 new ButtonInfo(
                    Language.Translate(40724), // Language.Translate(40724)
                    new BasicCommand(OnButtonXDSkinsClicked),
                    () => true,
                    () => currentUser.CheckActionPermission("xdpos_config_other_skins")),
                new ButtonInfo(
                     "Smart Connect",
                    new BasicCommand(OnButtonSmartConnectClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_other_smartconnect")),
                  new ButtonInfo(
                    Language.Translate(38600), // Language.Translate(38600)
                    new BasicCommand(OnButtonOfflineConfigurationClicked),
                    () => IniFile.DbType != DatabaseType.SQLite,
                    () => currentUser.CheckActionPermission("xdpos_config_other_poweron")),
                   new ButtonInfo(
                    Language.Translate(43269), // Language.Translate(43269)
                    new BasicCommand(OnButtonBrazilFiscalConfigClicked),
                    () => SolroMex.ClientCountryCode == 55,
                    () => !GlobalVars.IsOffline && currentUser.Supervisor),
                   new ButtonInfo(
                    "Pix",
                    new BasicCommand(OnButtonPixConfigClicked),
                    () => SolroMex.ClientCountryCode == 55,// Allow Pix Config only for Brazil Client
                    () => !GlobalVars.IsOffline && currentUser.Supervisor),
                   new ButtonInfo(
                    Language.Translate(39917), // Language.Translate(39917)
                    new BasicCommand(OnButtonRGPDConfigClicked),
                    () => GlobalVars.GDPR.Active && currentUser.CheckActionPermission("ConsentmentRequest"),
                    () => currentUser.CheckActionPermission("ConsentmentRequest")),
                    new ButtonInfo(
                     "E-mail",
                    new BasicCommand(OnButtonEmailServicesConfigurationClicked),
                    () => true,
                    () => true),
                    new ButtonInfo(
                     "Guita",
                    new BasicCommand(OnButtonGuitaConfigClicked),
                    () => SolroMex.IsModuleActive(LicenseModules.Guita),
                    () => true)
            };
        }
 
        /// <summary>
        /// Entries for the club section. All seven have true as their first condition and require
        /// an online connection plus a permission. Bar prices and the basic offer system share the
        /// ladiesnight permission key, and function passwords uses the keyboard shortcuts key.
        /// </summary>
        private List<ButtonInfo> BuildClubButtons(UserBE currentUser)
        {
            return new List<ButtonInfo>
            {
                new ButtonInfo(
                    Language.Translate(1065), // Language.Translate(1065)
                    new BasicCommand(OnButtonCardSeriesClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_disco_cardseries")),
                new ButtonInfo(
                    Language.Translate(12298), // Language.Translate(12298)
                    new BasicCommand(OnButtonLockedCardsClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_disco_blockedcards")),
                new ButtonInfo(
                    Language.Translate(1066), // Language.Translate(1066)
                    new BasicCommand(OnButtonHappyHourClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_disco_happyhours")),
                new ButtonInfo(
                    Language.Translate(12296), // Language.Translate(12296)
                    new BasicCommand(OnButtonBarPricesClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_disco_ladiesnight")),
                new ButtonInfo(
                    Language.Translate(13535), // Language.Translate(13535)
                    new BasicCommand(OnButtonFunctionPasswordClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_terminals_keyboardshortcuts")),
                new ButtonInfo(
                    Language.Translate(13538), // Language.Translate(13538)
                    new BasicCommand(OnButtonOfferSystemClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_disco_ladiesnight")),
                new ButtonInfo(
                    Language.Translate(212), // Language.Translate(212)
                    new BasicCommand(OnButtonAdvanceOfferSystemClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_disco_offersystem"))
            };
        }

        /// <summary>
        /// Entries for the system section. The kitchen printers label switches to text 14237 for
        /// the eCommerce and SpLiquidos programs, and two XDProducts values exclude it. Tables and
        /// zones are excluded for eCommerce. Advanced promotions need the PromotionSystem module, a
        /// non-SQLite database and an online connection. Currency checks a permission key from the
        /// tables group. Delivery and robots put the online check in the first condition.
        /// </summary>
        private List<ButtonInfo> BuildSystemButtons(UserBE currentUser)
        {
            return new List<ButtonInfo>
            {
                new ButtonInfo(
                    Language.Translate(46099), // Language.Translate(46099)
                    new BasicCommand(OnButtonGeneralConfigClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_system_general")),
                new ButtonInfo(
                    ((SolroMex.XDProgram == XDProg.eCommerce) || (SolroMex.XDProgram == XDProg.SpLiquidos))
                        ? Language.Translate(14237)
                        : Language.Translate(1062), // Language.Translate(14237) : Language.Translate(1062)
                    new BasicCommand(OnButtonKitchenPrintersClicked),
                    () => ((SolroMex.XDProduct != XDProducts.COFFEESHOP) && (SolroMex.XDProduct != XDProducts.MOOKI_JUNIOR)),
                    () => currentUser.CheckActionPermission("xdpos_config_system_printers")),
               new ButtonInfo(
                    Language.Translate(46100), // Language.Translate(46100)
                    new BasicCommand(OnButtonTablesClicked),
                    () => SolroMex.XDProgram != XDProg.eCommerce,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_system_tables")),
                new ButtonInfo(
                    Language.Translate(46101), // Language.Translate(46101)
                    new BasicCommand(OnButtonZonesClicked),
                    () => SolroMex.XDProgram != XDProg.eCommerce,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_system_zones")),
                new ButtonInfo(
                     Language.Translate(209), // Language.Translate(209)
                    new BasicCommand(OnButtonPromosClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_system_campaigns")),
                new ButtonInfo(
                     Language.Translate(39646), // Language.Translate(39646)
                    new BasicCommand(OnButtonAdvancedPromosClicked),
                    () => !GlobalVars.IsOffline && SolroMex.IsModuleActive(LicenseModules.PromotionSystem) && IniFile.DbType != DatabaseType.SQLite,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_system_campaigns")),
                 new ButtonInfo(
                     Language.Translate(40327), // Language.Translate(40327)
                    new BasicCommand(OnButtonPriceTablesClicked),
                    () => SolroMex.IsModuleActive(LicenseModules.ItemPriceTable),
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_system_pricetables")),
                 new ButtonInfo(
                     Language.Translate(46102), // Language.Translate(46102)
                    new BasicCommand(OnButtonCurrencyConfigClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_currency")),
                new ButtonInfo(
                     Language.Translate(20162), // Language.Translate(20162)
                    new BasicCommand(OnButtonDeliveryClicked),
                    () => !GlobalVars.IsOffline,
                    () => currentUser.CheckActionPermission("xdpos_config_system_delivery")),
                  new ButtonInfo(
                    Language.Translate(46910), // Language.Translate(46910)
                    new BasicCommand(OnButtonRobotsClicked),
                    () => !GlobalVars.IsOffline,
                    () => currentUser.CheckActionPermission("xdpos_config_system_robots"))
            };
        }

        /// <summary>
        /// Entries for the terminal section. The last two repeat club entries, with program
        /// conditions that keep them from doubling up with the club section. With 5 entries,
        /// BuildTable plans Math.Ceiling(5 / 4.0) = 2 rows, the size of this section's table.
        /// </summary>
        private List<ButtonInfo> BuildTerminalButtons(UserBE currentUser)
        {
            return new List<ButtonInfo>
            {
                new ButtonInfo(
                    Language.Translate(314), // Language.Translate(314)
                    new BasicCommand(OnButtonTerminalsClicked),
                    () => true,
                    () => currentUser.CheckActionPermission("xdpos_config_terminals_terminal")),
                new ButtonInfo(
                    Language.Translate(46104), // Language.Translate(46104)
                    new BasicCommand(OnButtonIniClicked),
                    () => true,
                    () => currentUser.CheckActionPermission("xdpos_config_terminals_ini")),
                new ButtonInfo(
                    Language.Translate(1070), // Language.Translate(1070)
                    new BasicCommand(OnButtonKeyboardShortcutsClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_terminals_keyboardshortcuts")),

                new ButtonInfo(
                    Language.Translate(1066), // Language.Translate(1066)
                    new BasicCommand(OnButtonHappyHourClicked),
                    () => SolroMex.XDProgram == XDProg.Restaurant,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_disco_happyhours")),
                new ButtonInfo(
                    Language.Translate(13535), // Language.Translate(13535)
                    new BasicCommand(OnButtonFunctionPasswordClicked),
                    () => SolroMex.XDProgram != XDProg.Disko,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_terminals_keyboardshortcuts")),
            };
        }

        /// <summary>
        /// Entries for the documents section. Types and series require an online connection, while
        /// counters only checks a permission. The 3 entries fit in the single row of its table.
        /// </summary>
        private List<ButtonInfo> BuildDocAndSeriesButtons(UserBE currentUser)
        {
            return new List<ButtonInfo>
            {
                new ButtonInfo(
                    Language.Translate(30090), // Language.Translate(30090)
                    new BasicCommand(OnButtonDocumentsClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_documents_types")),
                new ButtonInfo(
                    Language.Translate(1080), // Language.Translate(1080)
                    new BasicCommand(OnButtonSeriesClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_documents_series")),
                new ButtonInfo(
                    Language.Translate(1081), // Language.Translate(1081)
                    new BasicCommand(OnButtonCountersClicked),
                    () => true,
                    () => currentUser.CheckActionPermission("xdpos_config_documents_counters")),
            };
        }

        /// <summary>
        /// Entries for the base tables section, the largest list with 18 entries. User groups
        /// depend on PosUsesPermissionGroups in the global configuration and reuse the users
        /// permission key. Points, batches, serial number types and item attributes depend on
        /// licence modules, and address types are unconditional. Ten of the 18 entries require an
        /// online connection.
        /// </summary>
        private List<ButtonInfo> BuildBaseTableButtons(UserBE currentUser)
        {
            return new List<ButtonInfo>
            {
                new ButtonInfo(
                    Language.Translate(1052), // Language.Translate(1052)
                    new BasicCommand(OnButtonItemsGroupsClicked),
                    () => true,
                    () => currentUser.CheckActionPermission("xdpos_config_tables_itemgroups")),
                new ButtonInfo(
                    Language.Translate(1053), // Language.Translate(1053)
                    new BasicCommand(OnButtonTaxesClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_taxes")),
                new ButtonInfo(
                    Language.Translate(1054), // Language.Translate(1054)
                    new BasicCommand(OnButtonItemsClicked),
                    () => true,
                    () => currentUser.CheckActionPermission("xdpos_config_tables_items")),
                new ButtonInfo(
                    Language.Translate(1055), // Language.Translate(1055)
                    new BasicCommand(OnButtonPaymentTypesClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_paymenttypes")),
                new ButtonInfo(
                    Language.Translate(5046), // Language.Translate(5046)
                    new BasicCommand(OnButtonPaymentModeClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_paymentmodes")),
               new ButtonInfo(
                    Language.Translate(1056), // Language.Translate(1056)
                    new BasicCommand(OnButtonUsersClicked),
                    () => true,
                    () => currentUser.CheckActionPermission("xdpos_config_tables_users")),
                 new ButtonInfo(
                    Language.Translate(39185), // Language.Translate(39185)
                    new BasicCommand(OnButtonUserGroupConfigurationClicked),
                    () => GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups,
                    () => currentUser.CheckActionPermission("xdpos_config_tables_users")),
               new ButtonInfo(
                    Language.Translate(1057), // Language.Translate(1057)
                    new BasicCommand(OnButtonCustomersClicked),
                    () => true,
                    () => currentUser.CheckActionPermission("xdpos_config_tables_customers")),
               new ButtonInfo(
                    Language.Translate(46040), // Language.Translate(46040)
                    new BasicCommand(OnButtonAddressTypeConfigClicked),
                    () => true,
                    () => true),
               new ButtonInfo(
                    Language.Translate(32153), // Language.Translate(32153)
                    new BasicCommand(OnButtonEntityTypesClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_EntityTypes")),
               new ButtonInfo(
                    Language.Translate(5054), // Language.Translate(5054)
                    new BasicCommand(OnButtonLoadUnloadPlaceClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_loadunloadplace")),
               new ButtonInfo(
                    Language.Translate(12297), // Language.Translate(12297)
                    new BasicCommand(OnButtonReasonsCancellationClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_reasonscancellation")),
                new ButtonInfo(
                     Language.Translate(20480), // Language.Translate(20480)
                    new BasicCommand(OnButtonPointsConfigClicked),
                    () => SolroMex.IsModuleActive(LicenseModules.Fidelity),
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_points")),
                new ButtonInfo(
                    Language.Translate(39200), // Language.Translate(39200)
                    new BasicCommand(OnButtonEcoTaxesClicked),
                    () => true,
                    () => currentUser.CheckActionPermission("xdpos_config_tables_ecotaxes")),
                new ButtonInfo(
                    Language.Translate(39630), // Language.Translate(39630)
                    new BasicCommand(OnButtonBatchConfigClicked),
                    () => SolroMex.IsModuleActive(LicenseModules.Lote),
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_batch")),

                new ButtonInfo(
                    Language.Translate(39554), // Language.Translate(39554)
                    new BasicCommand(OnButtonSerialNumberTypeConfigClicked),
                    () => SolroMex.IsModuleActive(LicenseModules.SerialNumber),
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_serialnumber")),
                new ButtonInfo(
                    Language.Translate(39484), // Language.Translate(39484)
                    new BasicCommand(OnButtonItemAttributesConfigClicked),
                    () => SolroMex.IsModuleActive(LicenseModules.ItemAttribute),
                    () => currentUser.CheckActionPermission("xdpos_config_tables_itemattributes")),
                new ButtonInfo(
                    Language.Translate(46403), // Language.Translate(46403)
                    new BasicCommand(OnButtonBusinessAccountConfigClicked),
                    () => true,
                    () => !GlobalVars.IsOffline && currentUser.CheckActionPermission("xdpos_config_tables_businessaccount")),
            };
        }
        #endregion

        #region Events

        /// <summary>
        /// Hides the grid, arms its restore, forces the child modal and shows the child with all
        /// its widgets. Most click handlers use this path.
        /// </summary>
        private void ArmWindowDestroyedAndShow(Window window)
        {
            ArmWindowDestroyed(window);
            window.Modal = true;
            window.ShowAll();
        }

        /// <summary>
        /// Hides the grid and arranges for it to reappear when the given window is destroyed. It
        /// neither shows the window nor sets Modal on it.
        /// </summary>
        private void ArmWindowDestroyed(Window window)
        {
            // Whatever destroys the child, Destroyed fires and the grid becomes visible again.
            // Children are not otherwise tracked, so with two children alive the grid would return
            // as soon as either one is destroyed.
            window.Destroyed += (_, __) => _baseBox.Visible = true;
            _baseBox.Visible = false;
        }

        private void OnButtonEmailServicesConfigurationClicked()
        {
            var emailServicesConfigurationUI = new EmailConfigurationUI(this);
            ArmWindowDestroyedAndShow(emailServicesConfigurationUI);
        }

        /// <summary>
        /// Only hides the grid and arms the restore; no ShowAll or Modal is applied here. Documents
        /// types, advanced promotions, item attributes, serial number types, batches, eco taxes,
        /// entity types, customers and both offer systems are opened the same way.
        /// </summary>
        private void OnButtonRGPDConfigClicked()
        {
            var gdprConfigUI = new GDPRConfigUI(this);
            ArmWindowDestroyed(gdprConfigUI);
        }
        private void OnButtonPixConfigClicked()
        {
            var pixDialog = new PixConfigUI(this);
            ArmWindowDestroyedAndShow(pixDialog);
        }

        private void OnButtonBrazilFiscalConfigClicked()
        {
            var configBrazilFiscalDialog = new BrazilFiscalConfigUI(this);
            ArmWindowDestroyedAndShow(configBrazilFiscalDialog);
        }

        /// <summary>
        /// There are three outcomes. If active protection has not expired and the PowerOn module is
        /// licensed, the offline configuration window opens. If protection has expired, the POWERON
        /// restriction message is shown. If protection is valid but the module is missing, control
        /// falls through to message 14124 at the end.
        /// </summary>
        private void OnButtonOfflineConfigurationClicked()
        {

            if (!SolroMex.IsActiveProtectionExpired)
            {
                if (SolroMex.IsModuleActive(LicenseModules.PowerOn))
                {
                    var offlineConfigurationDialog = new OfflineConfigurationUI(this);
                    ArmWindowDestroyedAndShow(offlineConfigurationDialog);
                    return;
                }
            }
            else
            {
                // The restriction text comes from SolroMex for the POWERON key, while the caption
                // is translated text 63, as in the fall-through case.
                MessageDG.ShowExclamation(this, Language.Translate(63), SolroMex.GetActiveProtectionRestrictionMessage("POWERON"));
                return;
            }
            MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(14124));
        }

        private void OnButtonSmartConnectClicked()
        {
            var smartConnectDialog = new SmartConnectViewUI(this);
            ArmWindowDestroyedAndShow(smartConnectDialog);
        }

        private void OnButtonXDSkinsClicked()
        {
            var xdSkinsDialog = new XDSkinsUI(this);
            ArmWindowDestroyedAndShow(xdSkinsDialog);
        }

        private void OnButtonDokEditClicked()
        {
            var dokEditDialog = new DokFileEditUI(this);
            ArmWindowDestroyedAndShow(dokEditDialog);
        }

        private void OnButtonSyvoVansClicked()
        {
            var syvoVansDialog = new SyvoVansUI(this);
            ArmWindowDestroyedAndShow(syvoVansDialog);
        }

        private void OnButtonLicenseClicked()
        {
            var licenseDialog = new LicenseUI(this, IniFile.TerminalConfiguration);
            ArmWindowDestroyedAndShow(licenseDialog);
        }

        /// <summary>
        /// Opens the offer system with false as its second argument, where
        /// OnButtonOfferSystemClicked passes true. Both show message 213 instead of opening when
        /// the discount series list is null or empty.
        /// </summary>
        private void OnButtonAdvanceOfferSystemClicked()
        {
            if (GlobalVars.GlobalListSeriesDiscount != null && GlobalVars.GlobalListSeriesDiscount.Count > 0)
            {
                _baseBox.Visible = false;
                var xConfigOfferSystemUi = new XConfigOfferSystemUI(this, false);
                ArmWindowDestroyed(xConfigOfferSystemUi);
            }
            else
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(213));
            }
        }

        private void OnButtonOfferSystemClicked()
        {
            if (GlobalVars.GlobalListSeriesDiscount != null && GlobalVars.GlobalListSeriesDiscount.Count > 0)
            {
                // The grid is hidden before the offer window is constructed, so it is already
                // hidden while that constructor runs. ArmWindowDestroyed then hides it again and
                // arms the restore.
                _baseBox.Visible = false;
                var xConfigOfferSystemUi = new XConfigOfferSystemUI(this, true);
                ArmWindowDestroyed(xConfigOfferSystemUi);
            }
            else
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(213));
            }
        }

        private void OnButtonBarPricesClicked()
        {
            var barPricesDialog = new BarPricesUI(this);
            ArmWindowDestroyedAndShow(barPricesDialog);
        }

        /// <summary>
        /// Refresh is called only after ArmWindowDestroyedAndShow has made the window modal and
        /// shown it.
        /// </summary>
        private void OnButtonCardSeriesClicked()
        {
            var seriesDiscountDialog = new SeriesDiscountUI(this);
            ArmWindowDestroyedAndShow(seriesDiscountDialog);
            seriesDiscountDialog.Refresh();
        }

        private void OnButtonLockedCardsClicked()
        {
            var lockedCardsDialog = new LockedCardsUI(this);
            ArmWindowDestroyedAndShow(lockedCardsDialog);
        }

        private void OnButtonFunctionPasswordClicked()
        {
            var configFunctionPasswordUI = new XConfigFunctionPasswordDG(this);
            ArmWindowDestroyedAndShow(configFunctionPasswordUI);
        }

        /// <summary>
        /// Passes null as the second constructor argument. The club and terminal happy hour entries
        /// both use this handler, as both function password entries share
        /// OnButtonFunctionPasswordClicked.
        /// </summary>
        private void OnButtonHappyHourClicked()
        {
            var happyHourDialog = new HappyHourUI(this, null);
            ArmWindowDestroyedAndShow(happyHourDialog);
        }

        private void OnButtonKeyboardShortcutsClicked()
        {
            var configKeyboardShortcutsDialog = new KeyboardShortchutsDG(this);
            ArmWindowDestroyedAndShow(configKeyboardShortcutsDialog);
        }

        private void OnButtonIniClicked()
        {
            var configIniDialog = new XConfigIniUI(this);
            ArmWindowDestroyedAndShow(configIniDialog);
        }

        private void OnButtonTerminalsClicked()
        {
            var terminalsDialog = new TerminalUI(this);
            ArmWindowDestroyedAndShow(terminalsDialog);
        }

        private void OnButtonCountersClicked()
        {
            var documentsCountersDialog = new XConfigDocumentsCountersUI(this);
            ArmWindowDestroyedAndShow(documentsCountersDialog);
        }

        private void OnButtonSeriesClicked()
        {
            var documentsSeriesDialog = new XConfigDocumentsSeriesUI(this);
            ArmWindowDestroyedAndShow(documentsSeriesDialog);
        }

        private void OnButtonDocumentsClicked()
        {
            var documentsTypesDialog = new XConfigDocumentsTypesUI(this);
            ArmWindowDestroyed(documentsTypesDialog);
        }

        private void OnButtonDeliveryClicked()
        {
            var deliveryDialog = new DeliveryConfigUI(this);
            ArmWindowDestroyedAndShow(deliveryDialog);
        }

        private void OnButtonRobotsClicked()
        {
            var robotsConfigurationsUi = new RobotsConfigurationUI(this);
            ArmWindowDestroyedAndShow(robotsConfigurationsUi);
        }

        private void OnButtonCurrencyConfigClicked()
        {
            var currencyConfigDialog = new XConfigCurrencyUI(this);
            ArmWindowDestroyedAndShow(currencyConfigDialog);
        }

        private void OnButtonPriceTablesClicked()
        {
            var priceTablesDialog = new ItemPriceTableUI(this);
            ArmWindowDestroyedAndShow(priceTablesDialog);
        }

        private void OnButtonAdvancedPromosClicked()
        {
            var advancedPromosDialog = new SalesDiscountPromosViewUI(this);
            ArmWindowDestroyed(advancedPromosDialog);
        }

        private void OnButtonPromosClicked()
        {
            var promosDialog = new SalesPromoUI(this);
            ArmWindowDestroyedAndShow(promosDialog);
        }

        private void OnButtonZonesClicked()
        {
            var zonesDialog = new BoardZoneUI(this);
            ArmWindowDestroyedAndShow(zonesDialog);
        }

        private void OnButtonKitchenPrintersClicked()
        {
            var kitchenPrintersDialog = new KitchenPrintersUI(this);
            ArmWindowDestroyedAndShow(kitchenPrintersDialog);
        }

        private void OnButtonTablesClicked()
        {
            var tablesDialog = new SaleZoneAreaObjectUI(this);
            ArmWindowDestroyedAndShow(tablesDialog);
        }

        private void OnButtonGeneralConfigClicked()
        {
            var generalConfigDialog = new XConfigUI(this);
            ArmWindowDestroyedAndShow(generalConfigDialog);
        }

        /// <summary>
        /// BusinessAccountView receives a new BusinessAccountViewModel instead of this window, so
        /// no parent is passed to it here. It is still made modal, and the grid restore is still
        /// armed.
        /// </summary>
        private void OnButtonBusinessAccountConfigClicked()
        {
            var businessAccountConfigDialog = new BusinessAccountView(new BusinessAccountViewModel());
            ArmWindowDestroyedAndShow(businessAccountConfigDialog);
        }

        private void OnButtonItemAttributesConfigClicked()
        {
            var itemAttributeConfigDialog = new ItemAttributeConfigUI(this);
            ArmWindowDestroyed(itemAttributeConfigDialog);
        }

        private void OnButtonSerialNumberTypeConfigClicked()
        {
            var serialNumberTypeConfigDialog = new SerialNumberTypeConfigUI(this);
            ArmWindowDestroyed(serialNumberTypeConfigDialog);
        }

        private void OnButtonBatchConfigClicked()
        {
            var batchConfigDialog = new BatchConfigUI(this);
            ArmWindowDestroyed(batchConfigDialog);
        }

        private void OnButtonEcoTaxesClicked()
        {
            var ecoTaxConfigDialog = new EcoTaxConfigUI(this);
            ArmWindowDestroyed(ecoTaxConfigDialog);
        }

        private void OnButtonPointsConfigClicked()
        {
            var pointsConfigDialog = new PointsConfigUI(this);
            ArmWindowDestroyedAndShow(pointsConfigDialog);
        }

        private void OnButtonReasonsCancellationClicked()
        {
            // Passes true, a fixed title string that is not passed through Language.Translate,
            // this window as parent, and DestroyWithParent, so GTK also destroys the dialog if
            // this window is destroyed.
            var reasonsCancellationDialog = new ReasonsCancellationUI(true, "Motivo de Cancelamento", this, DialogFlags.DestroyWithParent);
            ArmWindowDestroyedAndShow(reasonsCancellationDialog);
        }

        private void OnButtonLoadUnloadPlaceClicked()
        {
            var loadUnloadDialog = new LoadUnloadPlaceUI(this);
            ArmWindowDestroyedAndShow(loadUnloadDialog);
        }

        private void OnButtonEntityTypesClicked()
        {
            var entityTypesViewUI = new EntityTypesUI(this);
            ArmWindowDestroyed(entityTypesViewUI);
        }

        private void OnButtonAddressTypeConfigClicked()
        {
            var addressTypeConfigDialog = new AddressTypeConfigUI(this);
            ArmWindowDestroyedAndShow(addressTypeConfigDialog);
        }

        private void OnButtonCustomersClicked()
        {
            var customerListWidget = new CustomerUI(this);
            ArmWindowDestroyed(customerListWidget);
        }

        private void OnButtonUserGroupConfigurationClicked()
        {
            // Passes null as the second constructor argument, as the happy hour handler does.
            var userGroupConfigurationDialog = new UserGroupUI(this, null);
            ArmWindowDestroyedAndShow(userGroupConfigurationDialog);
        }

        private void OnButtonUsersClicked()
        {
            var usersDialog = new UserUI(this);
            ArmWindowDestroyedAndShow(usersDialog);
        }

        private void OnButtonPaymentModeClicked()
        {
            var paymentModeDialog = new PaymentModeConfigUI(this);
            ArmWindowDestroyedAndShow(paymentModeDialog);
        }

        private void OnButtonPaymentTypesClicked()
        {
            var paymentTypesDialog = new XConfigPaymentTypesUI(this);
            ArmWindowDestroyedAndShow(paymentTypesDialog);
        }

        private void OnButtonItemsClicked()
        {
            var itemsDialog = new ItemUI(this);
            ArmWindowDestroyedAndShow(itemsDialog);
        }

        private void OnButtonTaxesClicked()
        {
            var taxesDialog = new XConfigTaxGroupUI(this);
            ArmWindowDestroyedAndShow(taxesDialog);
        }

        private void OnButtonItemsGroupsClicked()
        {
            var itemGroupDialog = new ItemGroupUI(this);
            ArmWindowDestroyedAndShow(itemGroupDialog);
        }

        private void OnButtonGuitaConfigClicked()
        {
            var itemGroupDialog = new XRest.UI_Dialog.GuitaConfigUI(this);
            ArmWindowDestroyedAndShow(itemGroupDialog);
        }

        /// <summary>
        /// Notifies terminals, calls Function.XDSpaRefresh only for the SpLiquidos program,
        /// reinitialises the Dallas key service and destroys this window. It then reinitialises the
        /// serial port mapper, reloads the DOK lists and user permissions, and loads the initial
        /// item page.
        /// </summary>
        private void OnButtonCloseClicked(XDctrButtonWT button)
        {
            // A new TerminalProvider is created for this one notification.
            var terminalProvider = new TerminalProvider();
            terminalProvider.NotifyTerminals_Configuration();
            if (SolroMex.XDProgram == XDProg.SpLiquidos)
                Function.XDSpaRefresh();
            Function.InitializeDallasKeyService();
            // Destroy comes before the remaining reloads, and the calls after it go through static
            // members or a singleton rather than this window's widgets.
            Destroy();
            MainWindow.InitializeSerialPortMapper();
            MainWindow.LoadDOKToLists(null);
            Function.ReloadUserPermissions();
            // Reloads page GlobalInitialPageNumber on the item selection widget through its
            // singleton instance.
            ItemsSelectionWT.GetInstance().LoadPage(GlobalVars.GlobalInitialPageNumber);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Creates a left-aligned, bold H2 section title. Every section heading in the constructor
        /// comes from this helper.
        /// </summary>
        private static Label BuildLabel(string labelText)
        {
            var label = new Label { LabelProp = labelText, Xalign = 0 };
            Font.SetLabelFont(label, true, Font.FontSize.H2);
            Font.SetLabelFontColor(label, "");
            return label;
        }

    /// <summary>
    /// Fills tableToFill with one button per visible entry, left to right and top to bottom, four
    /// per row. Hidden entries leave no gap, because the column index steps back so the next entry
    /// takes the same cell.
    /// </summary>
    private void BuildTable(List<ButtonInfo> buttonInfo, Table tableToFill)
        {
            var buttonIndex = 0;

            // The row count assumes every entry is visible: 5 entries give Math.Ceiling(5 / 4.0) =
            // 2. Each row consumes at least four entries unless the list runs out, so these rows
            // always reach every entry. Hidden entries only leave trailing cells or rows empty.
            var tableRows = (int)Math.Ceiling(buttonInfo.Count / 4d);

            for (var i = 0; i < tableRows; i++)
            {
                for (var j = 0; j < 4; j++)
                {
                    // A button is created and styled for every entry, hidden ones included, before
                    // visibility is checked. A hidden entry's button is simply never attached.
                    var button = new ButtonXD
                    {
                        Label = buttonInfo[buttonIndex].Label
                    };

                    // A null Sensitivity leaves the button's default sensitivity. Otherwise the
                    // delegate runs once here and is not evaluated again.
                    if (buttonInfo[buttonIndex].Sensitivity != null)
                    {
                        button.Sensitive = buttonInfo[buttonIndex].Sensitivity();
                    }

                    // Copying the command into a local declared inside the loop gives each click
                    // lambda its own entry's command. Capturing buttonIndex instead would read its
                    // final value, one past the end of the list, at click time.
                    ICommand buttonCommand = buttonInfo[buttonIndex].Command;

                    // The null-conditional call makes a click do nothing when an entry has no
                    // command, and this window is passed as the command parameter.
                    button.Clicked += (_) => buttonCommand?.Execute(this);
                    button.WidthRequest = ViewUtils.scale(ButtonWidth);
                    button.HeightRequest = ViewUtils.scaleHeight(ButtonHeight);
                    button.ButtonBorder = 2;
                    button.LabelPosition = ButtonXD.Position.Center;
                    // Normal colours come from the skin's mouse-out values and click-effect
                    // colours from its mouse-over values. Both are read through SkinBO's instance
                    // each time a button is built.
                    button.Colors = new ButtonColorsProprertie { Text = SkinBO.GetInstance().SkinBE.SkinButton.LabelFontColor, Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut, Background = SkinBO.GetInstance().SkinBE.SkinButton.LabelBackgroundColorMouseOut };
                    button.ClickEffectColors = new ClickEffectColorsProperties { Text = SkinBO.GetInstance().SkinBE.SkinButton.LabelFontColorOver, Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOver, Background = SkinBO.GetInstance().SkinBE.SkinButton.LabelBackgroundColorMouseOver };

                    // A visible entry takes cell (j, i), with Shrink on both axes and 2 pixels of
                    // padding on each side.
                    if (CheckVisibility(buttonInfo, buttonIndex))
                    {
                        tableToFill.Attach(button, (uint)j, (uint)j + 1, (uint)i, (uint)i + 1,
                        AttachOptions.Shrink, AttachOptions.Shrink,
                        2, 2);

                    }
                    else
                    {
                        // Stepping j back cancels the loop's increment, so the next entry lands in
                        // the cell this hidden one would have used. In the terminal list with
                        // index 3 hidden, indices 0 to 2 fill columns 0 to 2. Index 3 drops j to
                        // 2, the increment brings it back to 3, and index 4 lands in column 3,
                        // leaving row 1 empty.
                        j--;
                    }

                    // buttonIndex advances for every entry, visible or not. The inner break stops
                    // as soon as the list is used up, even partway through a row.
                    buttonIndex++;
                    if (buttonIndex >= buttonInfo.Count)
                    {
                        break;
                    }
                }
                // Repeats the end-of-list test for the outer loop, so no further rows are visited
                // once every entry has been placed or skipped.
                if (buttonIndex >= buttonInfo.Count)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// An entry without a Visibility delegate counts as visible; otherwise the delegate
        /// decides. BuildTable calls this once per entry.
        /// </summary>
        private static bool CheckVisibility(IReadOnlyList<ButtonInfo> buttonInfo, int listIndex)
        {
            return (buttonInfo[listIndex].Visibility == null) || buttonInfo[listIndex].Visibility();
        }

        #endregion
    }
}
