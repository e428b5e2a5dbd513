/*
 * Builds and opens the modal item-editing window, including its constructor, its Escape and
 * Page_Down keys, and its serial barcode lookup. The constructor builds the widgets, sets entry
 * formats and length limits, and wires focus, change and key handlers. It then loads the lookup
 * data, clears the form and puts a suggested new key in the key field. The country fiscal fields
 * and their handlers are added only under country checks. A barcode from the serial reader is
 * matched against GlobalVars.GlobalListItemBE and, if found, fills the form with that item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace XRest
{
    public partial class ItemUI : Gtk.Window
    {



        private TaxCodeProvider _taxCodeProvider = new TaxCodeProvider();
        private TaxProvider _taxProvider = new TaxProvider();
        private EntryXD txtMaxQuantityFractionated = new EntryXD();
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _duplicateSourceKeyId = "";


        private XConfigMemoryHelper _XConfigMemoryHelper = new XConfigMemoryHelper();
        private ItemStockProvider _stockControl = new ItemStockProvider();
        readonly FiscalTaxesBrazilProvider _fiscalTaxesBrazilProvider = new FiscalTaxesBrazilProvider();
        /// <summary>
        /// These fiscal lists start empty here; nothing in this constructor fills them.
        /// </summary>
        private List<FiscalTaxesBrazilBE> _fiscalTaxesBrazilList = new List<FiscalTaxesBrazilBE>();
        private List<FiscalTaxesBrazilBE> _icmsList = new List<FiscalTaxesBrazilBE>();
        private List<FiscalTaxesBrazilBE> _cofinsEList = new List<FiscalTaxesBrazilBE>();
        private List<FiscalTaxesBrazilBE> _cofinsSList = new List<FiscalTaxesBrazilBE>();
        private List<FiscalTaxesBrazilBE> _pisEList = new List<FiscalTaxesBrazilBE>();
        private List<FiscalTaxesBrazilBE> _pisSList = new List<FiscalTaxesBrazilBE>();
        private List<FiscalTaxesBrazilBE> _ibsCbsCstCodeList = new List<FiscalTaxesBrazilBE>();
        //Campo para informar a impressora de produção (Area de produção)

        public ItemUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
        {
            // Modal, transient for the parent and hinted as a dialog, so the window blocks the
            // parent and stays above it.
            Modal = true;
            parentWindow = parent;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            // Runs first; every widget configured below is used only after this call.
            MyBuild();

            // The setting is trimmed and upper-cased before the test, so a value like " fullscreen
            // " also switches to full screen.
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
            {
                Fullscreen();
            }

            DeleteEvent += OnDeleteEvent;

            KeyReleaseEvent += OnKeyReleaseEvent;

            ReloadLocalItemList();

            // The service tax checkbox is hidden for any client country code other than 55, and
            // the fiscal fields below are added only for 55.
            if (SolroMex.ClientCountryCode != 55)
            {
                chkServiceTax.Visible = false;
            }
            // The on-screen keyboard button starts insensitive and is hooked to OpenKeyboard; the
            // entries below call ActivateKeyboard when they get focus.
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += OpenKeyboard;

            if (SolroMex.ClientCountryCode == 55)
            { 
                AddFiscalFieldsBrazil();
            }

            //Definir formatação dos campos
            this.txtRetailPrice1.Format = EntryXD.FormatType.Decimal;
            this.txtRetailPrice2.Format = EntryXD.FormatType.Decimal;
            this.txtRetailPrice3.Format = EntryXD.FormatType.Decimal;
            this.txtRetailPrice4.Format = EntryXD.FormatType.Decimal;
            this.txtRetailPrice5.Format = EntryXD.FormatType.Decimal;
            this.txtPurchasePrice.Format = EntryXD.FormatType.Decimal;
            this.txtPurchasePriceNoTax.Format = EntryXD.FormatType.Decimal;
            this.txtPrice1.Format = EntryXD.FormatType.Decimal;
            this.txtPrice2.Format = EntryXD.FormatType.Decimal;
            this.txtPrice3.Format = EntryXD.FormatType.Decimal;
            this.txtPrice4.Format = EntryXD.FormatType.Decimal;
            this.txtPrice5.Format = EntryXD.FormatType.Decimal;
            // The numeric controls use FormatationType and attach focus handlers to their inner
            // CurrentEntry, while EntryXD fields use Format and are hooked directly.
            this.txtPrintOrder.FormatationType = XDctrNumbersWT.FormatType.PositiveNumbers;
            this.txtProductionPrinter.FormatationType = XDctrNumbersWT.FormatType.PositiveNumbers;
            this.txtCalories.FormatationType = XDctrNumbersWT.FormatType.Decimal;
            this.txtProteins.FormatationType = XDctrNumbersWT.FormatType.Decimal;
            this.txtFats.FormatationType = XDctrNumbersWT.FormatType.Decimal;
            this.txtCarbonHydrates.FormatationType = XDctrNumbersWT.FormatType.Decimal;
            // Caps the description at 200 characters and each of the five short names at 20.
            this.txtDescription.MaxLength = 200;
            this.txtShortName1.MaxLength = 20;
            this.txtShortName2.MaxLength = 20;
            this.txtShortName3.MaxLength = 20;
            this.txtShortName4.MaxLength = 20;
            this.txtShortName5.MaxLength = 20;

            // Initialize is called before subscribing to BarcodeReadCompleted, and the
            // subscription goes to the shared static mapper.
            SerialPortMapper.Initialize();
            SerialPortMapper.BarcodeReadCompleted += HandleSerialBarcodeRetrieved;
            //Eventos de foco dos componentes
            this.txtKeyId.FocusInEvent += ActivateKeyboard;
            this.txtBarcode.FocusInEvent += ActivateKeyboard;
            this.txtBarcode.KeyPressEvent += TxtBarcode_KeyPressEvent;
            this.txtDescription.FocusInEvent += ActivateKeyboard;
            this.txtShortName1.FocusInEvent += ActivateKeyboard;
            this.txtShortName2.FocusInEvent += ActivateKeyboard;
            this.txtShortName3.FocusInEvent += ActivateKeyboard;
            this.txtShortName4.FocusInEvent += ActivateKeyboard;
            this.txtShortName5.FocusInEvent += ActivateKeyboard;
            this.txtRetailPrice1.FocusInEvent += ActivateKeyboard;
            // Each price, retail price and purchase price entry has its own Changed handler, but
            // all twelve share the same focus-out and key-release handlers below.
            this.txtRetailPrice1.Changed += OnTxtRetailPrice1Changed;
            this.txtRetailPrice2.FocusInEvent += ActivateKeyboard;
            this.txtRetailPrice2.Changed += OnTxtRetailPrice2Changed;
            this.txtRetailPrice3.FocusInEvent += ActivateKeyboard;
            this.txtRetailPrice3.Changed += OnTxtRetailPrice3Changed;
            this.txtRetailPrice4.FocusInEvent += ActivateKeyboard;
            this.txtRetailPrice4.Changed += OnTxtRetailPrice4Changed;
            this.txtRetailPrice5.FocusInEvent += ActivateKeyboard;
            this.txtRetailPrice5.Changed += OnTxtRetailPrice5Changed;
            this.txtPurchasePrice.FocusInEvent += ActivateKeyboard;
            this.txtPurchasePrice.Changed += OnTxtPurchasePriceChanged;
            this.txtPurchasePriceNoTax.FocusInEvent += ActivateKeyboard;
            this.txtPurchasePriceNoTax.Changed += OnTxtPurchasePriceNoTaxChanged;
            this.txtPrice1.FocusInEvent += ActivateKeyboard;
            this.txtPrice1.Changed += OnTxtPrice1Changed;
            this.txtPrice2.FocusInEvent += ActivateKeyboard;
            this.txtPrice2.Changed += OnTxtPrice2Changed;
            this.txtPrice3.FocusInEvent += ActivateKeyboard;
            this.txtPrice3.Changed += OnTxtPrice3Changed;
            this.txtPrice4.FocusInEvent += ActivateKeyboard;
            this.txtPrice4.Changed += OnTxtPrice4Changed;
            this.txtPrice5.FocusInEvent += ActivateKeyboard;
            this.txtPrice5.Changed += OnTxtPrice5Changed;
            this.txtPrintOrder.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtCalories.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtProteins.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtFats.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtCarbonHydrates.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtPreparationTime.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtKerbWeight.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtPLU.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtImage.FocusInEvent += ActivateKeyboard;
            this.txtVideo.FocusInEvent += ActivateKeyboard;
            this.txtObs.FocusInEvent += ActivateKeyboard;
            this.txtWarningStock.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtRepositionStock.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtStockLocation.FocusInEvent += ActivateKeyboard;
            this.txtReplacementItem.FocusInEvent += ActivateKeyboard;
            this.txtSaleComission.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtMaxComission.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.entryCapacity.FocusInEvent += ActivateKeyboard;
            this.txtPercentageMargin1.FocusInEvent += ActivateKeyboard;
            this.txtPercentageMargin2.FocusInEvent += ActivateKeyboard;
            this.txtPercentageMargin3.FocusInEvent += ActivateKeyboard;
            this.txtPercentageMargin4.FocusInEvent += ActivateKeyboard;
            this.txtPercentageMargin5.FocusInEvent += ActivateKeyboard;

            this.txtRetailPrice1.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtRetailPrice2.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtRetailPrice3.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtRetailPrice4.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtRetailPrice5.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtPrice1.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtPrice2.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtPrice3.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtPrice4.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtPrice5.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtPurchasePrice.FocusOutEvent += HandlerTxtFocusOutEvent;
            this.txtPurchasePriceNoTax.FocusOutEvent += HandlerTxtFocusOutEvent;

            this.txtRetailPrice1.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtRetailPrice2.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtRetailPrice3.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtRetailPrice4.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtRetailPrice5.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtPrice1.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtPrice2.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtPrice3.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtPrice4.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtPrice5.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtPurchasePrice.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;
            this.txtPurchasePriceNoTax.KeyReleaseEvent += HandlerTxtKeyReleaseEvent;

            // The handlers on the fiscal combo, the CFOP search button and the CFOP entry are
            // wired only when GlobalVars.GlobalIsBrazil is set.
            if (GlobalVars.GlobalIsBrazil)
            {
                _cmbIbsCbsCstCode.Changed += CmbIbsCbsCstCode_Changed;
                _buttonSearchCfop.Clicked += ButtonSearchCfop_Clicked;
                _entryCfopCode.Changed += EntryCfopCode_Changed;
            }

            // The config is read by IniFile.ConfigID before the loaders run, and the item provider
            // works on a clone of the current database.
            _xconf = _XConfigMemoryHelper.Get(IniFile.ConfigID);
            _currentItem = new ItemBE();
            _itemControl = new ItemProvider(Db.CurrentDatabase.Clone());
            reloadFlag = false;
            _itemGroupControl = new ItemGroupBO();
            _unitControl = new ItemUnitProvider();

            // The loaders fill the lists and combos first, and CleanUp runs after them, so the
            // form starts from cleared fields.
            UpdatePrinterNames();
            LoadTree();
            LoadBarcodeTypes();
            LoadTaxes();
            LoadUnits();
            LoadCapacityUnits();
            LoadWarehouses();
            LoadItemTypes();
            LoadPrintItems();
            LoadBatchAndSerialNumbers();
            CleanUp();

            // The suggested key is written only after the loaders and CleanUp have run. Focus is
            // taken only if the key field can accept it.
            this.txtKeyId.Text = _itemControl.GetNewSugestedKeyId();
            if (this.txtKeyId.CanFocus)
            {
                this.txtKeyId.GrabFocus();
            }

            // The extra buttons and the fractionated entry are added last, after the form has been
            // loaded and cleared.
            AddButtonMenu();
            AddButtonPizza();
            AddButtonItemContract();
            AddFracionatedEntry();

        }

        public void ReloadLocalItemList()
        {
            // Because && binds tighter than ||, the type test keeps types 0 to 8, the Fractionated
            // type, or any type of 16 and above. Keys starting with "_" are then dropped. For
            // example, type 3 with key "A1" is kept, type 3 with key "_A1" is dropped, and type 10
            // is dropped unless it equals Fractionated.
            _localItemList = GlobalVars.GlobalListItemBE.Where(o => (o.ItemType >= 0 && o.ItemType <= 8 || o.ItemType == (int)ItemType.Fractionated || o.ItemType >= 16) && o.KeyId.StartsWith("_") == false).ToList();
        }

        private void OnKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            switch (args.Event.Key)
            {
                case Gdk.Key.Escape:
                    // With an empty key the window closes through OnDeleteEvent with null
                    // arguments. Otherwise the form and key are cleared and focus returns to the
                    // key, so a second Escape closes.
                    if (txtKeyId.Text.Trim() == "")
                    {
                        OnDeleteEvent(this, null);
                    }
                    else
                    {
                        CleanUp();
                        txtKeyId.Text = "";
                        txtKeyId.GrabFocus();
                    }
                    break;

                case Gdk.Key.Page_Down:
                    // Page_Down saves through the same handler as the save button, passing null as
                    // the sender.
                    OnButtonSaveClicked(null);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Trata o retorno do codigo de barras
        /// </summary>
        private void HandleSerialBarcodeRetrieved(string code) => Gtk.Application.Invoke((a, b) =>
        {
            // Runs on the GTK main loop through Application.Invoke, so widget changes happen there
            // whatever thread raised the event. The text is set before the empty check, so an
            // empty read still clears the barcode field.
            txtBarcode.Text = code;

            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            // The key is compared after upper-casing both sides, but the stored barcode is
            // compared as-is with the upper-cased code. A read of "abc1" matches key "ABC1" or
            // barcode "ABC1", but not barcode "abc1". The single | evaluates both comparisons, and
            // the first matching item wins.
            ItemBE selectedItem = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId.ToUpper() == code.ToUpper() | o.Barcode == code.ToUpper());

            if (!(selectedItem is null))
            {
                // The form is cleared before the found key is set and loaded, so no values from
                // the previous item remain.
                CleanUp();
                txtKeyId.Text = selectedItem.KeyId;
                PopulateItem(selectedItem.KeyId);
            }
            else
            {
                // With no match, the form is left as it was and only the barcode field keeps the
                // read code.
                txtBarcode.Text = code;
            }
        });
    }
}
