/*
 * Provides a GTK dialog for creating or editing one item record. It lays out entries and combos,
 * fills them from an ItemBE, and on OK validates the fields, copies them back onto that same
 * ItemBE and saves it through the item provider. The constructor stores the permission flags and
 * the item, builds the widgets, wires the key-id Changed handler, and loads groups, taxes and
 * barcode types. It then shows either a suggested key or the passed item. Typing or searching a
 * key swaps CurrentItem and calls LoadItem, which unwires the key-id handler while it writes the
 * fields. Several combos are index-based views of lists held in fields, so a row index chosen in
 * the UI is turned back into a value by indexing the same list on save. The favourite toggle is
 * written to storage immediately, apart from the OK path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business;

namespace XRest
{
    /// <summary>
    /// Dialog built on CommonFormUI with OK and Cancel buttons. Response is set before the window
    /// is destroyed, so a caller can tell OK from Cancel.
    /// </summary>
    public class ItemQuickEditUI : CommonFormUI
    {
        #region Private Variables

        /// <summary>
        /// Provider used for suggested keys, the in-use check, saving and pizza item updates.
        /// </summary>
        private ItemProvider _itemProvider;
        /// <summary>
        /// Used to generate EAN-13 codes and to find the item that already owns a barcode.
        /// </summary>
        private ItemBarcodeProvider _itemBarcodeProvider;
        private ItemGroupBO _itemGroupControl;
        /// <summary>
        /// Group to preselect; when set it overrides the item's own group in LoadItemGroups and
        /// LoadItem. The constructor treats an Id of int.MaxValue as a request to use the current
        /// item's group instead.
        /// </summary>
        private ItemGroupBE _sugestedItemGroup;

        /// <summary>
        /// Created unfocusable in MyBuild, like the description, short description and barcode
        /// entries; the constructor's VisibilityNotifyEvent handler turns focus back on for all
        /// four.
        /// </summary>
        private EntryXD entryKeyId;
        private XDctrButtonWT buttonSearch;
        private XDctrButtonWT buttonFavorite;
        private EntryXD entryBarcode;
        private EntryXD entryDescription;
        private EntryXD entryShortDescription;
        private ComboBoxXD comboItemGroup;
        private ComboBoxXD comboItemType;
        /// <summary>
        /// Rows are appended in the order of GlobalListItemBarcodeTypeBE, and the row index itself
        /// is what gets stored as ItemBE.BarcodeType.
        /// </summary>
        private Gtk.ComboBox comboBarcodeType;
        private XDctrButtonWT buttonGenerateBarcode;
        /// <summary>
        /// Row i shows _taxList[i] as "Id-Description"; LoadItem and SaveItem convert between Tax1
        /// and the row index through _taxList.
        /// </summary>
        private Gtk.ComboBox comboTax;
        private Gtk.ComboBox comboUnavailability;
        /// <summary>
        /// Parallel to the rows of comboUnavailability: Item1 is the number of minutes added to the
        /// current time on save, Item2 the row text. Index 0 means available, and the last index
        /// (8) is handled separately in SaveItem.
        /// </summary>
        private List<Tuple<int, string>> unavailabilityComboEntries;
        private EntryXD entryPVP1;
        private EntryXD entryPVP2;
        private EntryXD entryPVP3;
        private EntryXD entryPVP4;
        private EntryXD entryPVP5;
        private EntryXD entryPurchasePrice;
        /// <summary>
        /// Read-only display of the summed stock; its text is never written back on save.
        /// </summary>
        private EntryXD entryStock;
        private CheckButton checkButtonDiscontinued;
        private XDctrButtonWT buttonNew;
        private XDctrButtonWT buttonOptions;
        private XDctrButtonWT buttonPrinters;
        private XDctrButtonWT buttonNewItemGroup;

        /// <summary>
        /// Holds the global group list itself, not a copy, once LoadItemGroups has run.
        /// </summary>
        private List<ItemGroupBE> _itemGroupsList;
        /// <summary>
        /// Filled once by LoadTaxes; its order defines the rows of comboTax.
        /// </summary>
        private List<XConfigTaxCodeBE> _taxList;

        /// <summary>
        /// Supplies the tax list and the primary tax percentage used to derive net prices.
        /// </summary>
        private TaxCodeProvider _taxCodeProvider;
        /// <summary>
        /// Both flags start from the constructor arguments and are forced to false when the
        /// logged-in employee lacks the item configuration permission. MyBuild reads them to
        /// disable OK, key entry, search, New and new-group buttons. SaveItem and the favourite
        /// handler check _allowSave again.
        /// </summary>
        private bool _allowNew;
        private bool _allowSave;

        #endregion


        #region Properties

        /// <summary>
        /// The item being edited. SaveItem writes the field values straight into this object, and
        /// the item-type combo updates its ItemType as soon as the selection changes.
        /// </summary>
        public ItemBE CurrentItem { get; set; }

        /// <summary>
        /// Only stored by the constructor; nothing in this class reads it.
        /// </summary>
        public ButtonBE CurrentButtonBE { get; set; }

        #endregion

        /// <summary>
        /// Order matters here. Permissions and CurrentItem are set before MyBuild, because MyBuild
        /// reads _allowNew/_allowSave, and GenerateComboEntries and LoadItemTypes read CurrentItem.
        /// The final key-id step relies on WireEvents having run first.
        /// </summary>
        public ItemQuickEditUI(Gtk.Window parent, ItemBE item, ButtonBE button, ItemGroupBE sugestedItemGroup, bool allowNew, bool allowSave = true) : base(parent, 800, 500, "ItemQuickEditUI", Language.Translate(38655))
        {
            // MyBuild creates the four text entries with CanFocus false; focus is allowed again
            // once the window receives a visibility notification.
            base.VisibilityNotifyEvent += (a, b) =>
            {
                this.entryKeyId.CanFocus = true;
                this.entryDescription.CanFocus = true;
                this.entryShortDescription.CanFocus = true;
                this.entryBarcode.CanFocus = true;
            };

            _itemProvider = new ItemProvider();
            _itemGroupControl = new ItemGroupBO();
            _itemBarcodeProvider = new ItemBarcodeProvider();
            _taxCodeProvider = new TaxCodeProvider();

            _allowNew = allowNew;
            _allowSave = allowSave;
            _sugestedItemGroup = sugestedItemGroup;

            // Looks up the logged-in employee by number. If found and lacking the item
            // configuration action permission, creating and saving are both turned off. When no
            // employee matches, the flags stay as passed.
            UserBE employeeUser = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
            if (employeeUser != null && !employeeUser.CheckActionPermission("xdpos_config_tables_items"))
            {
                _allowNew = false;
                _allowSave = false;
            }

            CurrentItem = item;
            this.CurrentButtonBE = button;

            //Adiciona os botões ok e cancelar na parte inferior da tela.
            this.Initialize(CommonFormUI.FormType.OkCancelForm, true);

            MyBuild();
            WireEvents();
            LoadItemGroups();
            LoadTaxes();
            LoadItemBarcodeTypes();


            // int.MaxValue is a sentinel meaning "use the group of the item being edited"; with no
            // item the suggestion becomes null. This runs after LoadItemGroups has already tried
            // to select the sentinel Id, so LoadItem selects again with the replaced value.
            if (_sugestedItemGroup != null && _sugestedItemGroup.Id == int.MaxValue)
            {
                _sugestedItemGroup = CurrentItem != null ? GlobalVars.GlobalListItemGroups.FirstOrDefault(g => g.Id == CurrentItem.GroupId) : null;
            }

            // With no item or no key, setting the entry text fires OnEntryKeyIdChanged, wired just
            // above. That handler looks the suggested key up in the global list, creates a new
            // item when it is not found and calls LoadItem. Otherwise LoadItem is called directly.
            if (CurrentItem == null || string.IsNullOrEmpty(CurrentItem.KeyId))
            {
                this.entryKeyId.Text = _itemProvider.GetNewSugestedKeyId();
            }
            else
            {
                LoadItem();
            }
        }

        /// <summary>
        /// Builds two columns inside mainHBox. vBoxMainRight holds key, descriptions, group, type,
        /// barcode, tax and unavailability; vBoxMainLeft holds prices, stock and the discontinued
        /// flag. It also adds the New, Options and Printers buttons and hooks OK and Cancel. It
        /// reads CurrentItem and the permission flags, so it must run after the constructor has set
        /// them.
        /// </summary>
        public void MyBuild()
        {

            var mainHBox = new Gtk.HBox();
            var vBoxMainRight = new Gtk.VBox();
            var vBoxMainLeft = new Gtk.VBox();
            // An HBox packs left to right, so vBoxMainRight, packed first, appears on the left
            // side of the window.
            mainHBox.PackStart(vBoxMainRight, false, false, 5);
            mainHBox.PackStart(vBoxMainLeft, false, false, 5);

            //  --------
            //  vboxMain
            //  --------
            // ( VBoxFormRightCenter  )( VBoxFormLeftCenter )

            #region keyid

            Gtk.HBox hboxKeyId = new Gtk.HBox();
            Gtk.Label labelKeyId = GetNewLabel(Language.Translate(928), 95, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxKeyId.PackStart(labelKeyId, false, false, 5);
            entryKeyId = GetNewEntryText(String.Empty, 75, 25, true);
            entryKeyId.CanFocus = false;
            hboxKeyId.PackStart(entryKeyId, false, false, 5);

            this.buttonSearch = new XDctrButtonWT(ButtonType.Search);
            this.buttonSearch.HeightRequest = ViewUtils.scaleHeight(25);
            // Opens the item search and, when a key is returned, takes the matching item from the
            // global list and reloads the fields. If no item in the list has that key, CurrentItem
            // becomes null and LoadItem creates a new item with a suggested key.
            buttonSearch.Clicked += (a) =>
            {
                var itemSearch = new ItemSearchUI(this, "",false,false);
                var keyId = itemSearch.SelectItem();
                if (!String.IsNullOrEmpty(keyId))
                {
                    CurrentItem = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == keyId);
                    LoadItem();
                }
            };
            hboxKeyId.PackStart(this.buttonSearch, false, false, 5);


            this.buttonFavorite = new XDctrButtonWT();
            this.buttonFavorite.Image = ResourceManagerUtil.GetPixbuf("16x16.favorite.png");
            this.buttonFavorite.WidthRequest = ViewUtils.scale(40);
            this.buttonFavorite.TooltipText = Language.Translate(38066);
            this.buttonFavorite.Clicked += ButtonFavorite_Clicked;
            hboxKeyId.PackStart(this.buttonFavorite, false, false, 5);

            vBoxMainRight.PackStart(hboxKeyId, false, false, 5);

            #endregion

            #region Descrição

            Gtk.HBox hBoxNewDescription = new Gtk.HBox();
            Gtk.Label labelNewDescription = GetNewLabel(Language.Translate(901), 95, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hBoxNewDescription.PackStart(labelNewDescription, false, false, 5);
            entryDescription = GetNewEntryText(String.Empty, 300, 200, true);
            entryDescription.CanFocus = false;
            hBoxNewDescription.PackStart(entryDescription, false, false, 5);
            vBoxMainRight.PackStart(hBoxNewDescription, false, false, 5);

            #endregion

            #region desc cur

            Gtk.HBox hboxShortDesc = new Gtk.HBox();
            Gtk.Label labelShortDesc = GetNewLabel(Language.Translate(935) + ":", 95, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxShortDesc.PackStart(labelShortDesc, false, false, 5);
            entryShortDescription = GetNewEntryText(String.Empty, 200, 20, true);
            entryShortDescription.CanFocus = false;
            hboxShortDesc.PackStart(entryShortDescription, false, false, 5);
            vBoxMainRight.PackStart(hboxShortDesc, false, false, 5);

            #endregion

            #region itemgroup

            Gtk.HBox hboxItemGroup = new Gtk.HBox();
            Gtk.Label labelItemGroup = GetNewLabel(Language.Translate(5073), 95, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxItemGroup.PackStart(labelItemGroup, false, false, 5);
            comboItemGroup = GetNewComboXD(200);
            hboxItemGroup.PackStart(comboItemGroup, false, false, 5);

            this.buttonNewItemGroup = new XDctrButtonWT(ButtonType.Add);
            this.buttonNewItemGroup.Text = "+";
            buttonNewItemGroup.HeightRequest = ViewUtils.scaleHeight(25);
            buttonNewItemGroup.WidthRequest = ViewUtils.scale(30);
            // Opens the new-group dialog without blocking; the selection is updated from its
            // Destroyed handler, and only when the dialog ended with Ok. LoadItemGroups rebuilds
            // the combo from the global group list before the new group is selected by its Id,
            // since Active takes a group Id here.
            buttonNewItemGroup.Clicked += (a) =>
            {
                var editNewItemGroup = new ItemQuickEditNewGroupUI(this);

                editNewItemGroup.Destroyed += (c, b) =>
                {
                    if (editNewItemGroup.Response != MessageDG.MessageResponse.Ok)
                        return;

                    LoadItemGroups();
                    comboItemGroup.Active = editNewItemGroup.CurrentItemGroup.Id;
                };

                editNewItemGroup.ShowAll();
            };
            hboxItemGroup.PackStart(buttonNewItemGroup, false, false, 5);
            vBoxMainRight.PackStart(hboxItemGroup, false, false, 5);

            #endregion

            #region item type

            Gtk.HBox hboxItemType = new Gtk.HBox();
            Gtk.Label labelItemType = GetNewLabel(Language.Translate(31571), 95, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxItemType.PackStart(labelItemType, false, false, 5);
            comboItemType = GetNewComboXD(200);
            hboxItemType.PackStart(comboItemType, false, false, 5);

            vBoxMainRight.PackStart(hboxItemType, false, false, 5);

            // Called during MyBuild, so the type combo is filled and its selection taken from
            // CurrentItem as passed to the constructor.
            LoadItemTypes();


            // Writes the choice into CurrentItem immediately, so a changed type is held on the
            // object even if the form is cancelled; SaveItem sets it again from the combo.
            comboItemType.Changed += (a, b) =>
            {
                if (CurrentItem != null && comboItemType.ActiveNode != null)
                {
                    CurrentItem.ItemType = comboItemType.ActiveNode.Id;
                }
            };



            #endregion

            #region itemBarCode

            Gtk.HBox hboxItemBarCode = new Gtk.HBox();
            Gtk.Label labelItemBarCode = GetNewLabel(Language.Translate(4151), 95, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxItemBarCode.PackStart(labelItemBarCode, false, false, 5);
            entryBarcode = GetNewEntryText(String.Empty, 150, 50, true);
            entryBarcode.CanFocus = false;
            entryBarcode.KeyPressEvent += EntryBarcode_KeyPressEvent;
            hboxItemBarCode.PackStart(entryBarcode, false, false, 5);

            comboBarcodeType = GetNewCombo(100, false);
            comboBarcodeType.HeightRequest = ViewUtils.scaleHeight(30);
            hboxItemBarCode.PackStart(comboBarcodeType, false, false, 5);

            this.buttonGenerateBarcode = new XDctrButtonWT(ButtonType.Add);
            this.buttonGenerateBarcode.WidthRequest = ViewUtils.scale(60);
            this.buttonGenerateBarcode.HeightRequest = ViewUtils.scaleHeight(25);
            this.buttonGenerateBarcode.Text = Language.Translate(14393);
            // Keeps at most the first three characters of the current barcode, e.g. "5601234567"
            // becomes "560", and passes that trimmed text to the EAN-13 generator. An empty entry
            // passes an empty string.
            buttonGenerateBarcode.Clicked += (a) =>
            {
                if (!string.IsNullOrEmpty(entryBarcode.Text) && entryBarcode.Text.Length > 3)
                {
                    entryBarcode.Text = entryBarcode.Text.Substring(0, 3);
                }

                entryBarcode.Text = _itemBarcodeProvider.GenerateEAN13Barcode(entryBarcode.Text.Trim());
            };

            hboxItemBarCode.PackStart(buttonGenerateBarcode, false, false, 5);

            vBoxMainRight.PackStart(hboxItemBarCode, false, false, 5);

            #endregion

            #region tax

            Gtk.HBox hboxTax = new Gtk.HBox();
            Gtk.Label labelTax = GetNewLabel(Language.Translate(20073) + ":", 95, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxTax.PackStart(labelTax, false, false, 5);
            comboTax = GetNewCombo(200, false);
            comboTax.HeightRequest = ViewUtils.scaleHeight(30);
            hboxTax.PackStart(comboTax, false, false, 5);

            vBoxMainRight.PackStart(hboxTax, false, false, 5);

            #endregion

            #region unavailability

            Gtk.HBox hboxUnavailability = new Gtk.HBox();
            Gtk.Label labelUnavailability = GetNewLabel(Language.Translate(40628), 95, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxUnavailability.PackStart(labelUnavailability, false, false, 5);

            //cria a lista de possiveis itens
            unavailabilityComboEntries = GenerateComboEntries();

            comboUnavailability = GetNewCombo(250, false);
            comboUnavailability.HeightRequest = ViewUtils.scaleHeight(30);

            //popula o combo de acordo com a lista e adiciona a ele
            unavailabilityComboEntries.ForEach(x => comboUnavailability.AppendText(x.Item2));

            hboxUnavailability.PackStart(comboUnavailability, false, false, 5);

            vBoxMainRight.PackStart(hboxUnavailability, false, false, 5);

            #endregion

            #region PVP 1

            Gtk.HBox hboxPVP1 = new Gtk.HBox();
            Gtk.Label labelPVP1 = GetNewLabel(Language.Translate(31342) + " 1:", 125, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxPVP1.PackStart(labelPVP1, false, false, 5);
            entryPVP1 = GetNewEntryDecimal(0, false, -1, true);
            // When the virtual keyboard is not shown automatically, focusing a price entry runs
            // OnEntryDecimalFocus; the same hook is repeated for every decimal entry below except
            // stock.
            if (IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard == false)
                entryPVP1.FocusInEvent += OnEntryDecimalFocus;

            hboxPVP1.PackStart(entryPVP1, false, false, 5);


            vBoxMainLeft.PackStart(hboxPVP1, false, false, 5);

            #endregion

            #region PVP 2

            Gtk.HBox hboxPVP2 = new Gtk.HBox();
            Gtk.Label labelPVP2 = GetNewLabel(Language.Translate(31342) + " 2:", 125, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxPVP2.PackStart(labelPVP2, false, false, 5);
            entryPVP2 = GetNewEntryDecimal(0, false, -1, true);
            if (IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard == false)
                entryPVP2.FocusInEvent += OnEntryDecimalFocus;
            hboxPVP2.PackStart(entryPVP2, false, false, 5);

            vBoxMainLeft.PackStart(hboxPVP2, false, false, 5);


            #endregion

            #region PVP 3

            Gtk.HBox hboxPVP3 = new Gtk.HBox();
            Gtk.Label labelPVP3 = GetNewLabel(Language.Translate(31342) + " 3:", 125, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxPVP3.PackStart(labelPVP3, false, false, 5);
            entryPVP3 = GetNewEntryDecimal(0, false, -1, true);
            if (IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard == false)
                entryPVP3.FocusInEvent += OnEntryDecimalFocus;
            hboxPVP3.PackStart(entryPVP3, false, false, 5);

            vBoxMainLeft.PackStart(hboxPVP3, false, false, 5);


            #endregion

            #region PVP 4

            Gtk.HBox hboxPVP4 = new Gtk.HBox();
            Gtk.Label labelPVP4 = GetNewLabel(Language.Translate(31342) + " 4:", 125, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxPVP4.PackStart(labelPVP4, false, false, 5);
            entryPVP4 = GetNewEntryDecimal(0, false, -1, true);
            if (IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard == false)
                entryPVP4.FocusInEvent += OnEntryDecimalFocus;
            hboxPVP4.PackStart(entryPVP4, false, false, 5);

            vBoxMainLeft.PackStart(hboxPVP4, false, false, 5);


            #endregion

            #region PVP 5

            Gtk.HBox hboxPVP5 = new Gtk.HBox();
            Gtk.Label labelPVP5 = GetNewLabel(Language.Translate(31342) + " 5:", 125, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxPVP5.PackStart(labelPVP5, false, false, 5);
            entryPVP5 = GetNewEntryDecimal(0, false, -1, true);
            if (IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard == false)
                entryPVP5.FocusInEvent += OnEntryDecimalFocus;
            hboxPVP5.PackStart(entryPVP5, false, false, 5);

            vBoxMainLeft.PackStart(hboxPVP5, false, false, 5);


            #endregion

            #region Preco Compra

            Gtk.HBox hboxPurchasePrice = new Gtk.HBox();
            Gtk.Label labelPurchasePrice = GetNewLabel(Language.Translate(6017), 125, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxPurchasePrice.PackStart(labelPurchasePrice, false, false, 5);
            entryPurchasePrice = GetNewEntryDecimal(0, false, -1, true);
            if (IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard == false)
                entryPurchasePrice.FocusInEvent += OnEntryDecimalFocus;
            hboxPurchasePrice.PackStart(entryPurchasePrice, false, false, 5);

            // The purchase price row is only added to the layout for supervisors, or when
            // permission groups are in use and the employee has the cost price view permission.
            // The entry is created regardless, so LoadItem still fills it and SaveItem still reads
            // it when it is not shown.
            UserBE employeeUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
            if (employeeUser != null)
            {
                if (employeeUser.Supervisor || (GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups && employeeUser.CheckActionPermission("ItemViewModel.ViewCostPrice")))
                {
                    vBoxMainLeft.PackStart(hboxPurchasePrice, false, false, 5);
                }
            }
            #endregion

            #region Stock

            Gtk.HBox hboxStock = new Gtk.HBox();
            Gtk.Label labelStock = GetNewLabel(Language.Translate(4177), 125, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxStock.PackStart(labelStock, false, false, 5);
            entryStock = GetNewEntryDecimal(0, false, -1, true);
            // Stock is display only; the value comes from LoadItem.
            entryStock.IsEditable = false;
            hboxStock.PackStart(entryStock, false, false, 5);


            vBoxMainLeft.PackStart(hboxStock, false, false, 5);


            #endregion

            #region Disponibilidade


            Gtk.HBox hBoxCheckButtonDiscontinued = new Gtk.HBox();

            checkButtonDiscontinued = new Gtk.CheckButton();

            checkButtonDiscontinued.CanFocus = true;
            checkButtonDiscontinued.Name = "checkButtonInactive";
            checkButtonDiscontinued.Label = String.Format(Language.Translate(20190));
            checkButtonDiscontinued.DrawIndicator = true;

            checkButtonDiscontinued.UseUnderline = true;

            // Applies the form's paragraph font to the check button's text when its first child is
            // a Label.
            if (checkButtonDiscontinued.Children[0] is Label)
            {
                SkinUtilsUI.Font.SetLabelFont((Label)checkButtonDiscontinued.Children[0], false, SkinUtilsUI.Font.FontSize.Paragraph1);
            }

            hBoxCheckButtonDiscontinued.PackStart(checkButtonDiscontinued, false, false, 0);

            vBoxMainLeft.PackStart(hBoxCheckButtonDiscontinued, false, false, 5);

            #endregion

            Content.PackStart(mainHBox, true, true, 5);

            #region buttonOptions

            buttonNew = new XDctrButtonWT(ButtonType.New);
            // Clears the current item; LoadItem then creates a fresh item with a new suggested key
            // and the suggested group.
            buttonNew.Clicked += (a) =>
            {
                CurrentItem = null;
                LoadItem();
            };
            this.ContentButtons.PackStart(buttonNew, false, false, 5);

            this.buttonOptions = new XDctrButtonWT(ButtonType.Options);
            this.buttonOptions.Text = Language.Translate(4185);
            this.buttonOptions.Clicked += (a) =>
            {
                // Opens the options dialog non-modally on the same CurrentItem object, which may
                // be a new item not yet saved.
                var optionsItem = new ItemQuickEditOptionsUI(this, CurrentItem);
                optionsItem.ShowAll();
            };
            this.ContentButtons.PackStart(this.buttonOptions, false, false, 5);

            this.buttonPrinters = new XDctrButtonWT(ButtonType.Printers);
            this.buttonPrinters.Text = Language.Translate(4163);
            this.buttonPrinters.Clicked += (a) =>
            {
                var printersItem = new ItemQuickEditPrintersUI(this, CurrentItem);
                printersItem.ShowAll();
            };

            // The printers button is only added for products other than Retail and Restaurant.
            if (SolroMex.XDProduct != XDProducts.Retail && SolroMex.XDProduct != XDProducts.Restaurant)
            {
                this.ContentButtons.PackStart(this.buttonPrinters, false, false, 5);
            }

            #endregion

            // Response is set to Ok before SaveItem. It therefore stays Ok even when validation
            // fails and the form remains open; the form closes only when SaveItem reaches Destroy.
            this.FormButtonOK.Clicked += (a) =>
            {
                this.Response = MessageDG.MessageResponse.Ok;
                SaveItem();
            };
            this.FormButtonOK.Sensitive = _allowSave;

            this.FormButtonExit.Clicked += (a) =>
            {
                this.Response = MessageDG.MessageResponse.Cancel;
                this.Destroy();
            };

            // Either missing permission disables key editing, search, New and new-group creation;
            // OK is already tied to _allowSave above.
            if (!_allowNew || !_allowSave)
            {
                this.entryKeyId.Sensitive = false;
                this.buttonSearch.Sensitive = false;
                this.buttonNew.Sensitive = false;
                this.buttonNewItemGroup.Sensitive = false;
            }

        }

        /// <summary>
        /// Calls the form's keyboard button handler, then moves focus to the description entry so
        /// the price entry no longer holds focus.
        /// </summary>
        private void OnEntryDecimalFocus(object o, FocusInEventArgs args)
        {
            this.FormButtonKeyboard_Clicked(null);
            this.entryDescription.GrabFocus();
        }

        /// <summary>
        /// Only the key entry's Changed event is wired here; LoadItem calls UnWireEvents and
        /// WireEvents around its field writes.
        /// </summary>
        public void WireEvents()
        {
            this.entryKeyId.Changed += new EventHandler(OnEntryKeyIdChanged);
        }

        /// <summary>
        /// Removing a new delegate instance works because delegates compare equal on target and
        /// method.
        /// </summary>
        public void UnWireEvents()
        {
            this.entryKeyId.Changed -= new EventHandler(OnEntryKeyIdChanged);
        }

        /// <summary>
        /// Retorna a lista de acordo com as opções válidas
        /// </summary>
        /// <returns></returns>
        private List<Tuple<int, string>> GenerateComboEntries()
        {
            string minutosString = Language.Translate(15052); //minutos
            string horasDiasString = Language.Translate(40633); // $$h ou $$d
            string genericOptionString = Language.Translate(40630); //$$ +minutos

            List<Tuple<int, string>> retorno = new List<Tuple<int, string>>();
            retorno.Add(new Tuple<int, string>(0, Language.Translate(40629)));
            retorno.Add(new Tuple<int, string>(30, string.Format(genericOptionString, 30, minutosString)));
            retorno.Add(new Tuple<int, string>(60, string.Format(genericOptionString, 60, minutosString)));
            retorno.Add(new Tuple<int, string>(180, string.Format(genericOptionString, 3, horasDiasString)));
            retorno.Add(new Tuple<int, string>(360, string.Format(genericOptionString, 6, horasDiasString)));
            retorno.Add(new Tuple<int, string>(720, string.Format(genericOptionString, 12, horasDiasString)));
            retorno.Add(new Tuple<int, string>(1440, string.Format(genericOptionString, 24, horasDiasString)));
            retorno.Add(new Tuple<int, string>(2880, string.Format(genericOptionString, 48, horasDiasString)));
            // When the item is already unavailable for sale orders with an end still in the
            // future, the last row shows that end. It uses day, month and time if the end falls on
            // a later date, and only the time if it is today.
            if (CurrentItem != null && CurrentItem.IsUnavailableTo(EDocumentType.SaleOrder) && CurrentItem.UnavailableUntil > DateTime.Now)
            {
                if (CurrentItem.UnavailableUntil.Date > DateTime.Now.Date)
                {
                    retorno.Add(new Tuple<int, string>(0, Language.Translate(40631) + " " + CurrentItem.UnavailableUntil.ToString("dd-MM HH:mm")));
                }
                else
                {
                    retorno.Add(new Tuple<int, string>(0, Language.Translate(40631) + " " + CurrentItem.UnavailableUntil.ToString("HH:mm")));
                }

            }
            else
            {
                retorno.Add(new Tuple<int, string>(0, Language.Translate(40632))); //indisponivel
            }

            return retorno;
        }

        #region Events

        /// <summary>
        /// Normalizes the typed key to trimmed upper case and matches it against the global items
        /// compared the same way, so " ab1 " finds "AB1". An unknown key gives a new item that
        /// takes the typed key, with GroupOnOrders and AskingPrice set. An empty key gives a
        /// keyless item, which LoadItem then replaces by another fresh item without AskingPrice.
        /// </summary>
        private void OnEntryKeyIdChanged(object sender, EventArgs e)
        {

            if (!string.IsNullOrEmpty(entryKeyId.Text))
            {
                entryKeyId.Text = entryKeyId.Text.Trim().ToUpper();
                CurrentItem = GlobalVars.GlobalListItemBE.FirstOrDefault(o =>
                    o.KeyId.Trim().ToUpper() == entryKeyId.Text);
            }
            else
                CurrentItem = null;



            if (CurrentItem == null)
            {
                CurrentItem = ItemBE.NewItem();
                CurrentItem.GroupOnOrders = true;
                CurrentItem.AskingPrice = true;
                CurrentItem.KeyId = entryKeyId.Text;
            }

            this.LoadItem();
            // Focus returns to the key entry, because LoadItem ends by focusing the description.
            entryKeyId.GrabFocus();
        }



        #endregion

        #region Data Load Methods

        /// <summary>
        /// Builds combo nodes of Id, parent Id and description from the global group list. It
        /// selects by group Id: the suggested group when set, otherwise the first node. With a null
        /// or empty list the combo is left untouched.
        /// </summary>
        public void LoadItemGroups()
        {
            List<Node> list = new List<Node>();

            _itemGroupsList = new List<ItemGroupBE>();
            ItemGroupBE item = new ItemGroupBE();
            item.Id = 0;
            item.Description = " ";
            _itemGroupsList = GlobalVars.GlobalListItemGroups;

            if (_itemGroupsList != null && _itemGroupsList.Count > 0)
            {
                list = _itemGroupsList.Select(o => new Node(o.Id, o.IdParent, o.Description)).ToList();
                comboItemGroup.ModifyList(list);

                if (_sugestedItemGroup != null)
                {
                    comboItemGroup.Active = _sugestedItemGroup.Id;
                }
                else if (list != null)
                {
                    comboItemGroup.Active = list[0].Id;
                }
            }

        }

        /// <summary>
        /// Selects the type by its Id, or 0 when no item is loaded.
        /// </summary>
        public void LoadItemTypes()
        {
            comboItemType.ModifyList(ItemTypeHelper.GetItemTypeNodes());

            if (CurrentItem != null)
                comboItemType.Active = CurrentItem.ItemType;
            else
                comboItemType.Active = 0;
        }

        /// <summary>
        /// Appends one row per barcode type. It is called once from the constructor; a second call
        /// would append the rows again.
        /// </summary>
        public void LoadItemBarcodeTypes()
        {
            for (int i = 0; i < GlobalVars.GlobalListItemBarcodeTypeBE.Count; i++)
            {
                comboBarcodeType.AppendText(GlobalVars.GlobalListItemBarcodeTypeBE[i].Description);
            }
        }

        /// <summary>
        /// Fetches every tax code once and appends rows in list order; the row index is the only
        /// link back to _taxList.
        /// </summary>
        public void LoadTaxes()
        {
            _taxList = new List<XConfigTaxCodeBE>();
            _taxList = _taxCodeProvider.GetAll();

            for (int i = 0; i < _taxList.Count; i++)
            {
                comboTax.AppendText(_taxList[i].Id.ToString() + "-" + _taxList[i].Description);
            }
        }


        /// <summary>
        /// Fills every field from CurrentItem, first creating a new item when needed. The key
        /// handler is unwired for the duration, so writing entryKeyId.Text does not run
        /// OnEntryKeyIdChanged, which itself calls LoadItem.
        /// </summary>
        public void LoadItem()
        {
            UnWireEvents();

            // First case: the key entry is empty and the current item has no key, so the item is
            // replaced by a fresh one with GroupOnOrders and the suggested group, still without a
            // key. Second case: there is no item at all, so the fresh item also gets a suggested
            // key from the provider.
            if (string.IsNullOrEmpty(this.entryKeyId.Text) && CurrentItem != null && string.IsNullOrEmpty(CurrentItem.KeyId))
            {
                CurrentItem = ItemBE.NewItem();
                CurrentItem.GroupOnOrders = true;
                if (_sugestedItemGroup != null)
                {
                    CurrentItem.GroupId = _sugestedItemGroup.Id;
                }
            }
            else if (CurrentItem == null)
            {
                CurrentItem = ItemBE.NewItem();
                CurrentItem.GroupOnOrders = true;
                CurrentItem.KeyId = _itemProvider.GetNewSugestedKeyId();

                if (_sugestedItemGroup != null)
                {
                    CurrentItem.GroupId = _sugestedItemGroup.Id;
                }
            }

            entryKeyId.Text = CurrentItem.KeyId;
            entryDescription.Text = (CurrentItem.Description == null) ? "" : CurrentItem.Description;
            entryShortDescription.Text = (CurrentItem.ShortName1 == null) ? "" : CurrentItem.ShortName1;
            entryBarcode.Text = (CurrentItem.Barcode == null) ? "" : CurrentItem.Barcode;
            comboBarcodeType.Active = CurrentItem.BarcodeType;
            // Prices are converted from the base currency to the current one and rounded to its
            // item decimal places, with halves away from zero; e.g. 1.235 with 2 places shows
            // 1.24.
            entryPVP1.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(CurrentItem.RetailPrice1), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
            entryPVP2.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(CurrentItem.RetailPrice2), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
            entryPVP3.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(CurrentItem.RetailPrice3), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
            entryPVP4.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(CurrentItem.RetailPrice4), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
            entryPVP5.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(CurrentItem.RetailPrice5), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
            entryPurchasePrice.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(CurrentItem.PurchasePrice), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();

            // Stock shows 0.00 unless the item uses stock control. In that case the available
            // quantities of all its stock rows are summed, e.g. 3.5 and 2 give 5.50.
            this.entryStock.Text = "0.00";
            if (CurrentItem.StockControl)
            {
                ItemStockProvider itemStockProvider = new ItemStockProvider();
                List<ItemStock> itemStocks = itemStockProvider.GetAllForItem(CurrentItem.KeyId);
                if (itemStocks != null && itemStocks.Count > 0)
                {
                    this.entryStock.Text = itemStocks.Sum(x => x.AvailableQuantity).ToString("0.00");
                }
            }


            this.checkButtonDiscontinued.Active = CurrentItem.Discontinued;


            if (comboItemGroup.Nodes != null && comboItemGroup.Nodes.Count > 0)
            {

                // A suggested group always wins over the item's own group when selecting.
                if (_sugestedItemGroup != null)
                {
                    comboItemGroup.Active = _sugestedItemGroup.Id;
                }
                else
                {
                    comboItemGroup.Active = CurrentItem.GroupId;
                }
            }

            if (_taxList != null && _taxList.Count > 0)
            {
                // Maps Tax1 to a row through _taxList. FindIndex gives -1 when the code is
                // missing, and the next check falls back to row 0.
                comboTax.Active = _taxList.FindIndex(o => o.Id == CurrentItem.Tax1);
            }

            if (_taxList != null && _taxList.Count > 0 && comboTax.Active < 0)
            {
                comboTax.Active = 0;
            }

            // Selects the node whose Id equals ItemType, or the first node when none matches.
            if (comboItemType.Nodes != null && comboItemType.Nodes.Count > 0)
            {
                int index = CurrentItem.ItemType; 

                Node node = null;

                foreach (var nodekg in comboItemType.Nodes)
                {
                    if (nodekg.Id == index)
                    {
                        node = nodekg;
                        break;
                    }

                }

                if (node != null)
                {
                    comboItemType.Active = node.Id;
                }
                else
                {
                    comboItemType.Active = comboItemType.Nodes[0].Id;
                }

            }

            // Unavailable items select the last row (8) and all others row 0; the timed rows 1 to
            // 7 are not selected on load.
            if (CurrentItem.IsUnavailableTo(EDocumentType.SaleOrder))
            {
                comboUnavailability.Active = unavailabilityComboEntries.Count - 1; //aponta para o valor de dispo
            }
            else
            {
                comboUnavailability.Active = 0; //aponta para o valor de dispo
            }
            

            // The favourite icon mirrors IsFavorite, using the same choice as
            // ButtonFavorite_Clicked.
            if(CurrentItem.IsFavorite)
            {
                this.buttonFavorite.Image = ResourceManagerUtil.GetPixbuf("16x16.favorite_remove.png");
            }
            else
            {
                this.buttonFavorite.Image = ResourceManagerUtil.GetPixbuf("16x16.favorite.png");
            }

            entryDescription.GrabFocus();
            WireEvents();
        }

        /// <summary>
        /// Validates in a fixed order and stops at the first failure with a message, leaving the
        /// form open. The checks are: key present, description of at least two characters after
        /// trimming (" a " fails), a group, a tax row, and a barcode not owned by another key. It
        /// then copies the fields into CurrentItem, derives net prices, sets unavailability and
        /// saves.
        /// </summary>
        public void SaveItem()
        {

            if (!_allowSave)
            {
                return;
            }

            if (string.IsNullOrEmpty(entryKeyId.Text))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4196));
                return;
            }
            else if (string.IsNullOrEmpty(entryDescription.Text) || entryDescription.Text.Trim().Length < 2)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(39494));
                return;
            }
            else if (comboItemGroup.Active <= 0)
            {
                if (_itemGroupsList != null && _itemGroupsList.Count > 0)
                {
                    comboItemGroup.Active = _itemGroupsList[0].Id;
                }

                if (comboItemGroup.Active <= 0)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4198));
                    return;
                }
            }

            if (comboTax.Active < 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4199));
                return;
            }

            // Keys are compared trimmed and in upper case, so the barcode already stored on the
            // item being edited does not count as a clash with itself.
            if (!string.IsNullOrEmpty(entryBarcode.Text))
            {
                var itemExists = _itemBarcodeProvider.GetItemWithBarcode(entryBarcode.Text);
                if (itemExists != null && itemExists.KeyId.Trim().ToUpper() != entryKeyId.Text.Trim().ToUpper())
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4201) + "\n " + itemExists.KeyId + "  -  " + itemExists.Description);
                    return;
                }
            }

            CurrentItem.KeyId = entryKeyId.Text.Trim().ToUpper();

            // ItemInUse is checked on the normalized key. If the item is in use and the
            // description changed, the user must confirm; answering No keeps the old description
            // while the other changes still save.
            bool inUse = _itemProvider.ItemInUse(CurrentItem.KeyId);
            CurrentItem.Barcode = entryBarcode.Text;

            // No barcode type selection is stored as 0.
            if (comboBarcodeType.Active < 0)
            {
                CurrentItem.BarcodeType = 0;
            }
            else
            {
                CurrentItem.BarcodeType = comboBarcodeType.Active;
            }

            if (inUse && CurrentItem.Description != entryDescription.Text)
            {
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(37806)) == MessageDG.MessageResponse.Yes)
                {
                    CurrentItem.Description = entryDescription.Text;
                }
            }
            else
            {
                CurrentItem.Description = entryDescription.Text;
            }

            // An empty short name is taken from the first 20 characters of the description, e.g. a
            // 25-character description gives its first 20, while shorter ones are copied whole.
            // The entry is updated to match.
            if (string.IsNullOrEmpty(entryShortDescription.Text))
            {
                CurrentItem.ShortName1 = CurrentItem.Description.Substring(0, (CurrentItem.Description.Length > 20) ? 20 : CurrentItem.Description.Length);
                entryShortDescription.Text = CurrentItem.ShortName1;
            }
            else
            {
                CurrentItem.ShortName1 = entryShortDescription.Text;
            }

            CurrentItem.GroupId = comboItemGroup.Active;

            // The one selected tax code is written to all five tax slots.
            CurrentItem.Tax1 = _taxList[comboTax.Active].Id;
            CurrentItem.Tax2 = _taxList[comboTax.Active].Id;
            CurrentItem.Tax3 = _taxList[comboTax.Active].Id;
            CurrentItem.Tax4 = _taxList[comboTax.Active].Id;
            CurrentItem.Tax5 = _taxList[comboTax.Active].Id;

            CurrentItem.RetailPrice1 = entryPVP1.GetDecimal();
            CurrentItem.RetailPrice2 = entryPVP2.GetDecimal();
            CurrentItem.RetailPrice3 = entryPVP3.GetDecimal();
            CurrentItem.RetailPrice4 = entryPVP4.GetDecimal();
            CurrentItem.RetailPrice5 = entryPVP5.GetDecimal();

            CurrentItem.PurchasePrice = entryPurchasePrice.GetDecimal();

            // The region's primary tax percentage becomes a divisor: 23 gives 1.23, so a retail
            // price of 12.30 yields a net price of 10.00 with two decimals. Zero or negative gives
            // 1, making net equal to retail.
            decimal taxPercentage = _taxCodeProvider.GetPrimaryTaxValue(_taxList[comboTax.Active].Id, GlobalVars.GlobalXConfigBE.RegionId);

            if (taxPercentage > 0)
            {
                taxPercentage = ((taxPercentage / 100) + 1);
            }
            else
            {
                taxPercentage = 1;
            }

            // Row 0 clears both unavailability states and resets UnavailableUntil to
            // DateTime.MinValue. Row 8 marks the item unavailable for sale orders only if it is
            // not already, and leaves UnavailableUntil as it is. Any other row makes the item
            // temporarily unavailable until now plus that row's minutes, e.g. row 3 gives now plus
            // 180 minutes.
            switch(this.comboUnavailability.Active)
            {
                case 0:
                    CurrentItem.SetTemporarySaleUnavailability(false);
                    CurrentItem.SetUnavailabilityTo(EDocumentType.SaleOrder, false);
                    CurrentItem.UnavailableUntil = DateTime.MinValue;
                    break;
                case 8:
                    switch(CurrentItem.IsUnavailableTo(EDocumentType.SaleOrder))
                    { 
                        case true:
                            break;
                        default:
                            CurrentItem.SetUnavailabilityTo(EDocumentType.SaleOrder, true);
                            break;
                    }
                    break;
                default:
                    CurrentItem.SetTemporarySaleUnavailability(true);
                    CurrentItem.SetUnavailabilityTo(EDocumentType.SaleOrder, false);
                    CurrentItem.UnavailableUntil = DateTime.Now.AddMinutes(unavailabilityComboEntries[this.comboUnavailability.Active].Item1);
                    break;
            }

            // The item type is taken as the combo's active Id.
            if(comboItemType != null && comboItemType.Active >= 0)
            {
                CurrentItem.ItemType = comboItemType.Active;
            }

            CurrentItem.NetPrice1 = Math.Round(CurrentItem.RetailPrice1 / taxPercentage, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            CurrentItem.NetPrice2 = Math.Round(CurrentItem.RetailPrice2 / taxPercentage, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            CurrentItem.NetPrice3 = Math.Round(CurrentItem.RetailPrice3 / taxPercentage, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            CurrentItem.NetPrice4 = Math.Round(CurrentItem.RetailPrice4 / taxPercentage, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            CurrentItem.NetPrice5 = Math.Round(CurrentItem.RetailPrice5 / taxPercentage, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            CurrentItem.PurchaseNetPrice = Math.Round(CurrentItem.PurchasePrice / taxPercentage, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);

            CurrentItem.Discontinued = checkButtonDiscontinued.Active;
            try
            {
                ItemBE oldItem = null;
                bool updatedPizza = false;
                // Whether the save is an insert is decided by the key's absence from the global
                // item dictionary, checked before saving.
                bool isNew = !GlobalVars.GlobalDictionaryItems.ContainsKey(CurrentItem.KeyId);
                // Pizza updates are offered only for items with an Id above 0 that the provider
                // accepts, and only if the user confirms. The global list entry with the same key
                // is looked up before Save runs.
                if (CurrentItem.Id > 0 && _itemProvider.CanUpdatePizzaItems(CurrentItem) &&
                    MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(20551)) ==
                    MessageDG.MessageResponse.Yes)
                {
                    updatedPizza = true;
                    oldItem = GlobalVars.GlobalListItemBE.Find(o => string.Equals(o.KeyId, CurrentItem.KeyId));
                }

                DataOperationsManager.Save(_itemProvider, CurrentItem, isNew);

                // For client country code 55, any Brazil tax data attached to the item is saved
                // separately after the main record.
                if (SolroMex.ClientCountryCode == 55)
                {
                    if (CurrentItem.TaxesBrazil != null)
                    {
                        new ItemTaxesBrazilProvider().InsertOrUpdateTaxesBrazil(CurrentItem.TaxesBrazil);
                    }
                }

                // The pizza update runs after the item itself is saved, given the current item and
                // the entry found earlier.
                if (updatedPizza && oldItem != null)
                {
                    _itemProvider.UpdatePizzaItem(CurrentItem, oldItem);
                }
                this.Destroy();
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(32551));
                return;
            }

        }

        /// <summary>
        /// Toggles IsFavorite, swaps the icon and writes the flag at once through UpdateFavorite
        /// and DataOperationsManager.OnUpdate, independent of OK. It does nothing without save
        /// permission or when the item has no key.
        /// </summary>
        private void ButtonFavorite_Clicked(XDctrButtonWT button)
        {
            if (!_allowSave || CurrentItem == null || string.IsNullOrEmpty(CurrentItem.KeyId))
            {
                return;
            }

            CurrentItem.IsFavorite = !CurrentItem.IsFavorite;

            if (CurrentItem.IsFavorite)
            {
                button.Image = ResourceManagerUtil.GetPixbuf("16x16.favorite_remove.png");
            }
            else
            {
                button.Image = ResourceManagerUtil.GetPixbuf("16x16.favorite.png");
            }

            ItemProvider itemProvider = new ItemProvider();
            itemProvider.UpdateFavorite(CurrentItem);

            DataOperationsManager.OnUpdate(CurrentItem);
        }

        /// <summary>
        /// ConnectBefore makes this run before the entry's own key handling. On Enter in alternate
        /// barcode mode, the text is converted through KeyboardMapper.GetFromAltString. It is
        /// replaced only when the result has at least 8 characters; shorter or empty results leave
        /// the text unchanged.
        /// </summary>
        [GLib.ConnectBefore]
        private void EntryBarcode_KeyPressEvent(object o, KeyPressEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return)
            {
                if (IniFile.TerminalConfiguration.AltBarcodeMode)
                {
                    string realString = KeyboardMapper.GetFromAltString(this.entryBarcode.Text);

                    if (!string.IsNullOrEmpty(realString) && realString.Length >= 8) //tem que ter ao menos 8 dígitos sendo um EAN8
                    {
                        this.entryBarcode.Text = realString;
                    }
                }
            }
        }

        #endregion
    }
}
