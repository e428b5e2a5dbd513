/*
 * Event handlers for the item editing window, covering buttons, price entries, fiscal combos and
 * batch/serial setup. Most handlers read or replace the shared _currentItem and pass it to
 * _itemControl or a data provider, then refresh widgets from the result. Price entries route to
 * UpdatePrice or UpdateRetailPrice by which field changed, and the on-screen keyboard uses the
 * same split. ActivateKeyboard must run on a widget's focus before OpenKeyboard, because it
 * records the target in currentFocusedObject. Several handlers reload the form through
 * PopulateItem, either by key or by index into _localItemList.
 */
using System;
using Gtk;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Data;
using System.Threading;
using static RalnoRa.Utils.Localization;
using System.Linq;
using RalnoRa.Entities.Brazil;
using RalnoRa.Business.Brazil.FiscalTables;
using RalnoRa.Data.Providers;
using static RalnoRa.Utils.Extensions;
using RalnoRa.License;
using System.ComponentModel;

namespace XRest
{
public partial class ItemUI : Gtk.Window
{
    /// <summary>
    /// Unlinks the selected ration from the current item in three steps: delete the stored link,
    /// purge it from the global complement cache, then reload the grid from the provider. If no
    /// rations remain, ShowComplements is cleared and the item is saved so the flag is persisted
    /// too.
    /// </summary>
    protected void OnButtonRemoveRationClicked(XDctrButtonWT sender)
    {
        ItemBE tempRation = (ItemBE)dataGridItemRations.GetSelectedDocument();
        ItemComplementBE itemComplement1 = new ItemComplementBE();

        // With no row selected the handler warns and returns before anything is created or
        // deleted.
        if (tempRation == null)
        {
            MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(356));
            return;
        }

        ItemComplementProvider itemComplementProvider1 = new ItemComplementProvider();
        itemComplement1.ItemKeyId = this._currentItem.KeyId;
        itemComplement1.ComplementKeyId = tempRation.KeyId;

        itemComplementProvider1.Delete(itemComplement1, ComplementType.Ration);

        // All three keys must match, so a complement of another type with the same item/complement
        // pair stays in the cache.
        GlobalVars.GlobalListItemsComplements.RemoveAll(x => x.ItemKeyId == itemComplement1.ItemKeyId &&
                                                             x.ComplementKeyId == itemComplement1.ComplementKeyId &&
                                                             x.ComplementType == ComplementType.Ration);

        // Rereading from the provider, not editing the list in memory, keeps the grid in step with
        // what is actually stored.
        _listItemRations = itemComplementProvider1.GetAllComplements(_currentItem, false, ComplementType.Ration, false);
        dataGridItemRations.ModifyList(_listItemRations);

        // The count is read after ModifyList, so it reflects the reloaded list.
        if (dataGridItemRations.DocumentList.Count == 0)
        {
            _currentItem.ShowComplements = false;
            _itemControl.Save(_currentItem, false);
        }
    }

    /// <summary>
    /// An empty string from SelectItem means nothing was picked. ShowAll runs in both cases so the
    /// window is shown again after the search dialog.
    /// </summary>
    protected void OnButton322Clicked(XDctrButtonWT sender)
    {
        ItemSearchUI itemSearchUI = new ItemSearchUI(this, "", false, true);

        string temp = itemSearchUI.SelectItem();

        ShowAll();

        if (temp != "")
        {
            txtKeyId.Text = temp;

            PopulateItem(temp);
        }
    }

    /// <summary>
    /// Picks an image file, stores its path in txtImage and loads a preview. The dialog is modal
    /// and transient for this window, so it stays above the editor.
    /// </summary>
    protected void OnButtonSearchImageClicked (XDctrButtonWT sender)
	{

        FileChooserDialog fc = new FileChooserDialog(Language.Translate(4207),
            null,
            FileChooserAction.Open);

        // Default icon, replaced only for the three XDProgram values tested below. Any other value
        // keeps this default.
        string icon = "icon.xdrest.ico";

        if (SolroMex.XDProgram == XDProg.XDPOS)
            icon = "icon.xdpos.ico";
        else
        if (SolroMex.XDProgram == XDProg.NORDEMEX)
            icon = "icon.nordemex.ico";
        else
        if (SolroMex.XDProgram == XDProg.XDSPA)
            icon = "icon.xdspa.ico";

        fc.Icon = ResourceManagerUtil.GetPixbuf(icon);
        fc.Modal = true;
        fc.TransientFor = this;
        fc.TypeHint = Gdk.WindowTypeHint.Dialog;

        fc.AddButton(Stock.Cancel, ResponseType.Cancel);
        fc.AddButton(Stock.Open, ResponseType.Accept);

        // One filter holding all four patterns, so the dialog lists only .png, .bmp, .gif and .jpg
        // files.
        FileFilter filter = new FileFilter();

        filter.AddPattern("*.png");
        filter.AddPattern("*.bmp");
        filter.AddPattern("*.gif");
        filter.AddPattern("*.jpg");

        fc.Filter = filter;
        fc.SelectMultiple = (false);

        if (fc.Run() == (int)ResponseType.Accept)

        {
            txtImage.Text = fc.Filename.ToString();

            // When PathTAG is set, the stored path swaps that prefix for the placeholder and uses
            // forward slashes. Example: PathTAG "C:\Data" and file "C:\Data\img\a.png" give
            // "<<PATHTAG>>/img/a.png".
            if (!string.IsNullOrEmpty(IniFile.PathTAG))
            {
                txtImage.Text = txtImage.Text.Replace(IniFile.PathTAG, "<<PATHTAG>>").Replace("\\", "/");
            }

            //COLOCAR A IMAGEM NO QUADRADO
            try
            {
                // The placeholder is expanded back to PathTAG only for loading. The image is
                // scaled to 150x150 with preserve-aspect false, so it is stretched to fill the
                // square. If loading throws, txtImage keeps the path but the preview is left as it
                // was.
                imageItem.Pixbuf = new Gdk.Pixbuf(txtImage.Text.Trim().Replace("<<PATHTAG>>", IniFile.PathTAG), 150, 150, false);
            }
            catch (Exception exception)
            {

            }
        }

        // Runs whether the user accepted or cancelled, so the dialog is freed on both paths.
        fc.Destroy();
    }

    /// <summary>
    /// Same picker for video files, but it only stores the chosen path. There is no PathTAG
    /// substitution and no preview, and the dialog is not made modal or transient.
    /// </summary>
    protected void OnButtonSearchVideoClicked(XDctrButtonWT sender)
    {

        FileChooserDialog fc = new FileChooserDialog(Language.Translate(4208),
            null,
            FileChooserAction.Open);

        string icon = "icon.xdrest.ico";

        if (SolroMex.XDProgram == XDProg.XDPOS)
            icon = "icon.xdpos.ico";
        else
            if (SolroMex.XDProgram == XDProg.NORDEMEX)
            icon = "icon.nordemex.ico";
        else
            if (SolroMex.XDProgram == XDProg.XDSPA)
            icon = "icon.xdspa.ico";

        fc.Icon = ResourceManagerUtil.GetPixbuf(icon);

        fc.AddButton(Stock.Cancel, ResponseType.Cancel);
        fc.AddButton(Stock.Open, ResponseType.Accept);

        FileFilter filter = new FileFilter();

        filter.AddPattern("*.wmv");
        filter.AddPattern("*.mpg");
        filter.AddPattern("*.mp4");
        filter.AddPattern("*.avi");

        fc.Filter = filter;
        fc.SelectMultiple = (false);

        if (fc.Run() == (int)ResponseType.Accept)

        {
            txtVideo.Text = fc.Filename.ToString();
        }

        fc.Destroy();
    }

    /// <summary>
    /// The retail price entries and the purchase price entry all recompute through
    /// UpdatePrice(false).
    /// </summary>
    protected void OnTxtRetailPrice1Changed(object sender, EventArgs e)
    {
        UpdatePrice(false);
    }

    protected void OnTxtRetailPrice2Changed(object sender, EventArgs e)
    {
        UpdatePrice(false);
    }

    protected void OnTxtRetailPrice3Changed(object sender, EventArgs e)
    {
        UpdatePrice(false);
    }

    protected void OnTxtRetailPrice4Changed(object sender, EventArgs e)
    {
        UpdatePrice(false);
    }

    protected void OnTxtRetailPrice5Changed(object sender, EventArgs e)
    {
        UpdatePrice(false);
    }

    protected void OnTxtPurchasePriceChanged(object sender, EventArgs e)
    {
        UpdatePrice(false);
    }

    /// <summary>
    /// The no-tax purchase price and the txtPrice entries recompute in the other direction, through
    /// UpdateRetailPrice(false). OpenKeyboard uses the same split by entry name.
    /// </summary>
    protected void OnTxtPurchasePriceNoTaxChanged(object sender, EventArgs e)
    {
        UpdateRetailPrice(false);
    }

    protected void OnTxtPrice1Changed(object sender, EventArgs e)
    {
        UpdateRetailPrice(false);
    }

    protected void OnTxtPrice2Changed(object sender, EventArgs e)
    {
        UpdateRetailPrice(false);
    }

    protected void OnTxtPrice3Changed(object sender, EventArgs e)
    {
        UpdateRetailPrice(false);
    }

    protected void OnTxtPrice4Changed(object sender, EventArgs e)
    {
        UpdateRetailPrice(false);
    }
    protected void OnTxtPrice5Changed (object sender, EventArgs e)
	{
        UpdateRetailPrice(false);
    }

    /// <summary>
    /// A tax change recomputes prices with true, then the margin. The margin runs second so it uses
    /// the updated prices.
    /// </summary>
    protected void OnCmbTaxChanged(object sender, EventArgs e)
    {
        UpdatePrice(true);
        UpdateMargin();
    }

    /// <summary>
    /// Closing goes through OnDeleteEvent, so the button takes the same path as closing the window.
    /// </summary>
    protected void OnButtonCloseClicked(XDctrButtonWT sender)
    {
        this.OnDeleteEvent(this, null);
    }

    /// <summary>
    /// A fresh ItemBE replaces the current item before the form is cleared. The suggested key is
    /// written after CleanUp and ResetDuplicateItemChanges so those calls cannot wipe it.
    /// </summary>
    protected void OnButtonNewClicked(XDctrButtonWT sender)
    {
        _currentItem = new ItemBE();

        CleanUp();
        ResetDuplicateItemChanges();

        txtKeyId.Text = _itemControl.GetNewSugestedKeyId();

        if (txtDescription.CanFocus)
            txtDescription.GrabFocus();
    }

    /// <summary>
    /// Disables the keyboard button, then enables it again only if the sender has focus and its
    /// exact runtime type is one of the four tested. The match uses GetType() == typeof, so
    /// subclasses do not match, which is why EntryXD is tested on its own. currentFocusedObject is
    /// only ever overwritten, never cleared here, so it keeps the last matching widget.
    /// </summary>
    protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
    {
        keyboardButton.Sensitive = false;

        if (sender.GetType() == typeof(Gtk.Entry))
            if ((sender as Gtk.Entry).IsFocus)
            {
                currentFocusedObject = sender;

                keyboardButton.Sensitive = true;
            }

        if (sender.GetType() == typeof(EntryXD))
            if ((sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender;

                keyboardButton.Sensitive = true;
            }


        if (sender.GetType() == typeof(Gtk.TextView))
            if ((sender as Gtk.TextView).IsFocus)
            {
                currentFocusedObject = sender;

                keyboardButton.Sensitive = true;
            }

        if (sender.GetType() == typeof(FormatedEntryWT))
            if ((sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender;

                keyboardButton.Sensitive = true;
            }

    }
    /// <summary>
    /// Chooses a keyboard by the exact type of the last focused widget. A plain Entry named
    /// XDctrNumbersEntry gets the numeric keypad, and any other Entry gets the text keyboard. A
    /// TextView gets the text keyboard, and an EntryXD gets the text keyboard or keypad depending
    /// on its Format. Nothing happens if no widget has been recorded.
    /// </summary>
    protected void OpenKeyboard(XDctrButtonWT sender)
	{
        
        Gtk.Entry temp;
        Gtk.TextView temp2;

        if (currentFocusedObject != null)
        {
            if (currentFocusedObject.GetType() == typeof(Gtk.Entry))
            {
                temp = currentFocusedObject as Gtk.Entry;

                if (temp.Name.ToString().Equals("XDctrNumbersEntry"))
                {
                    decimal outmsg;
                    XDctrNumericKeyboardWT tecNumerico = new XDctrNumericKeyboardWT(this, Language.Translate(1042), false, "");
                    // The keypad result is cast to decimal and written back with ToString, so it
                    // takes the current culture's number format. Prices are then recomputed with
                    // UpdatePrice(true).
                    outmsg = (decimal)tecNumerico.Run();
                    temp.Text = outmsg.ToString();
                    UpdatePrice(true);
                    return;
                }
                else
				{
					Entry entry = currentFocusedObject as Gtk.Entry;

					KeyboardWT dlg = new KeyboardWT(this, ref entry, true, true);

					// On Enter, if the edited entry's name contains TXTKEYID (case-insensitive)
					// and the key text is not blank, PopulateItem runs on a new thread stored in
					// tItemSearch.
					dlg.OnEnterKeyPress += delegate
					{
						if (entry.Name.ToUpper().Contains("TXTKEYID"))
						{
							if (txtKeyId.Text.Trim() != "")
							{
								tItemSearch = new Thread(delegate ()
								{
																PopulateItem(txtKeyId.Text);				
								});
								tItemSearch.Start();
							}
						}
					};				
						
				}

				ShowAll();
            }
            else
            if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
            {
                temp2 = currentFocusedObject as Gtk.TextView;
                KeyboardWT dlg = new KeyboardWT(this, ref temp2, true, true);
                dlg.Modal = true;
            }
            else
                if (currentFocusedObject.GetType() == typeof(EntryXD))
            {
                EntryXD temp3 = currentFocusedObject as EntryXD;

                // Only the Text format uses the text keyboard. Every other EntryXD format falls
                // through to the numeric keypad below.
                if (temp3.Format == EntryXD.FormatType.Text)
                {
                    temp = currentFocusedObject as Gtk.Entry;

                    KeyboardWT dlg = new KeyboardWT(this, ref temp, true, true);

                    // Unlike the plain Entry case, the TXTKEYID name test and the blank-key test
                    // are combined in one condition.
                    dlg.OnEnterKeyPress += delegate
                    {
                        if (temp3.Name.ToUpper().Contains("TXTKEYID") && txtKeyId.Text.Trim() != "")
                        {
                            tItemSearch = new Thread(delegate ()
                            {
                                PopulateItem(txtKeyId.Text);
                            });
                            tItemSearch.Start();
                        }
                    };

                    ShowAll();

                }
                else
                {
                    decimal outmsg;
                    XDctrNumericKeyboardWT tecNumerico = new XDctrNumericKeyboardWT(this, Language.Translate(1042), false, "");
                    outmsg = (decimal)tecNumerico.Run();
                    temp3.Text = outmsg.ToString();

                    // Names starting with "txtPrice" or containing "NoTax" recompute retail
                    // prices; all others recompute prices. For example, "txtRetailPrice2" does not
                    // start with "txtPrice", so it goes to UpdatePrice(true).
                    if (temp3.Name.StartsWith("txtPrice") || temp3.Name.Contains("NoTax"))
                        UpdateRetailPrice(true);
                    else
                        UpdatePrice(true);
                }
            }
        }
    }
    /// <summary>
    /// Duplicating needs a current key. It records the source key and sets the duplicate flag, then
    /// detaches OnTxtKeyIdChanged. The detach must come before txtKeyId.Text is assigned so the new
    /// suggested key does not trigger that handler. Barcode and stock are cleared because the copy
    /// must not inherit them.
    /// </summary>
    protected void OnButtonDuplicateClicked(XDctrButtonWT sender)
    {
        try
        {
            if (string.IsNullOrEmpty(this._currentItem.KeyId))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13048));
            }
            else
            {
                this._duplicateFlag = true;
                this._duplicateSourceKeyId = this._currentItem.KeyId;
                this.txtKeyId.Changed -= new System.EventHandler(this.OnTxtKeyIdChanged);
                this.txtBarcode.Text = "";
                // The "N3" format gives three decimal places, for example "0.000" in an
                // invariant-style culture.
                this.txtStock.Text = 0M.ToString("N3");

                // The source item is reloaded into the form first, and only then is the key
                // replaced, so every other field comes from the source.
                this.PopulateItem(this._currentItem.KeyId);
                this.txtKeyId.Text = this._itemControl.GetNewSugestedKeyId();
            }
        }
        catch (Exception e)
        {
            Log.Write(e);
            System.Console.WriteLine(e);
            MessageDG.ShowError(this, Constant.ApplicationName, e.Message);
        }
    }
    /// <summary>
    /// The try covers only creating and showing the barcode dialog. The callback runs later,
    /// outside it.
    /// </summary>
    protected void OnButtonSearchByBarCodeClicked(XDctrButtonWT sender)
    {
        try
        {

            CodigoBarrasDG codigoBarras = new CodigoBarrasDG(this);

            
                codigoBarras.OnBarCodeEvent += delegate (ItemBarcodeBE tempBarcode)
                {
                    if (tempBarcode != null)
                    {
                        //Confere se o item já existe na lista _localItemList
                        int index = -1;
                        // A barcode with an empty ItemKeyId keeps index -1 and falls through to
                        // the not-found warning. Matching upper-cases both keys, so "abc" finds
                        // "ABC".
                        if (!string.IsNullOrEmpty(tempBarcode.ItemKeyId))
                            index = _localItemList.FindIndex(o => o.KeyId.ToUpper() == tempBarcode.ItemKeyId.ToUpper());

                        //Se o item existir na lista _localItemList preenche o controle de item selecionado
                        if (index > -1)
                            PopulateItem(index);
                        else
                            MessageDG.ShowExclamation(this, Language.Translate(42770), Language.Translate(44184));
                    }
                    else
                        MessageDG.ShowExclamation(this, Language.Translate(42770), Language.Translate(44184));
                };


            codigoBarras.Show();
        }
        catch (Exception e)
        {
            MessageDG.ShowError(this, Constant.ApplicationName, e.Message);
        }
    }

    #region FISCAL_BRAZIL

    /// <summary>
    /// Related fields are cleared first, so a deselection (Active -1) leaves them empty. The combo
    /// index is used directly in _icmsList, so the combo rows must align one to one with that list.
    /// A null entry maps to code -1.
    /// </summary>
    private void CmbICMS_Changed(object sender, EventArgs e)
    {
        CleanRelatedICMSFields();

        if (cmbICMS.Active == -1)
            return;

        var selectedIcmsTax = _icmsList[cmbICMS.Active];

        int RealICMSCode = selectedIcmsTax?.Code ?? -1;

        SetupRelatedICMSWidgets(GetRelatedFramesByICMSRealCode(RealICMSCode));
    }

    /// <summary>
    /// Lets the user pick a CFOP from all loaded codes. An empty dictionary produces a message and
    /// no search dialog.
    /// </summary>
    private void ButtonSearchCfop_Clicked(XDctrButtonWT button)
    {
        var cfopList = CfopManager.CfopDictionary.Values.ToList();

        if (cfopList == null || cfopList.Count <= 0)
        {
            MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não foi possível carregar os códigos de CFOP!");
            return;
        }

        var searchUI = new QuickListSearchUI<CFOP>(this, cfopList, QuickSearchTypes.Cfop);

        var selectedItem = searchUI.GetSelectedItem();

        if (selectedItem == null)
            return;

        // "D4" zero-pads the code, so 102 becomes "0102".
        _entryCfopCode.Text = selectedItem.Code.ToString("D4");
        _entryCfopDescription.Text = selectedItem.Description;
    }

    /// <summary>
    /// Row 0 of the CST combo is a placeholder, so the list is offset by one: Active 3 reads
    /// _ibsCbsCstCodeList[2]. A value of 0 or less covers both no selection and the placeholder,
    /// leaving the classification combo reset.
    /// </summary>
    private void CmbIbsCbsCstCode_Changed(object sender, EventArgs e)
    {
        ResetIbsCbsClassificationCodeComboBox();

        if (_cmbIbsCbsCstCode.Active <= 0)
            return;

        var ibsCbsCst = _ibsCbsCstCodeList[_cmbIbsCbsCstCode.Active - 1].Code;
        PopulateIbsCbsClassificationCodeComboBox(ibsCbsCst);
    }

    /// <summary>
    /// Keeps the description in step with the typed code. Blank, non-numeric or unknown codes clear
    /// it. int.TryParse accepts zero-padded text, so "0102" resolves to 102.
    /// </summary>
    private void EntryCfopCode_Changed(object sender, EventArgs e)
    {
        int cfopCode;

        if (string.IsNullOrWhiteSpace(_entryCfopCode.Text) || !int.TryParse(_entryCfopCode.Text, out cfopCode))
        {
            _entryCfopDescription.Text = string.Empty;
            return;
        }            

        var cfop = CfopManager.Get(cfopCode);

        if (cfop == null)
        {
            _entryCfopDescription.Text = string.Empty;
            return;
        }

        _entryCfopDescription.Text = cfop.Description;
    }

    #endregion

    /// <summary>
    /// Each call adds another Clicked subscription, so it must run once or a single click would
    /// print several times.
    /// </summary>
    private void LoadPrintItems()
    {
        this.btPrintItems.Clicked += this.PrintItems;
    }

    /// <summary>
    /// After a yes/no confirmation, builds the item listing query for the current tax region, loads
    /// it into a DataTable and sends it to the terminal's printer.
    /// </summary>
    private void PrintItems(XDctrButtonWT sender)
    {
        MessageDG.MessageResponse response = MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(13049));

        if (response == MessageDG.MessageResponse.Yes)
        {
            // The listing covers every item except ItemType 15. The joins are LEFT, and the region
            // test sits in the ON clause. So items with no tax code, no tax in this region or no
            // extra fields still appear, with nulls in those columns. TAX1 to TAX5 all read the
            // same column, which derives from items.tax1.
            string sqlCommand = @"select
    				    Items.GroupId AS GroupId,
    				    Items.KeyId AS ItemKeyId,
    				    Items.Description AS Description,
    				    Items.RetailPrice1 AS RetailPrice1,
    				    Items.RetailPrice2 AS RetailPrice2,
    				    Items.RetailPrice3 AS RetailPrice3,
    				    Items.RetailPrice4 AS RetailPrice4,
    				    Items.RetailPrice5 AS RetailPrice5,
    				    xconfigtaxes.tax as TAX1,
    				    xconfigtaxes.tax as TAX2,
    				    xconfigtaxes.tax as TAX3,
    				    xconfigtaxes.tax as TAX4,
    				    xconfigtaxes.tax as TAX5,
    				    IEF.PropertyName1,
    				    IEF.PropertyValue1,
    				    IEF.PropertyName2,
    				    IEF.PropertyValue2,
    				    IEF.PropertyName3,
    				    IEF.PropertyValue3,
    				    IEF.PropertyName4,
    				    IEF.PropertyValue4,
    				    IEF.PropertyName5,
    				    IEF.PropertyValue5,
    				    IEF.PropertyName6,
    				    IEF.PropertyValue6,
    				    IEF.PropertyName7,
    				    IEF.PropertyValue7,
    				    IEF.PropertyName8,
    				    IEF.PropertyValue8,
    				    IEF.PropertyName9,
    				    IEF.PropertyValue9,
    				    IEF.PropertyName10,
    				    IEF.PropertyValue10 
    				from items 
    				                left join xconfigtaxescodes ON items.tax1 = xconfigtaxescodes.id
                                    left join xconfigtaxesgroups ON xconfigtaxescodes.id = xconfigtaxesgroups.taxcodeid
                                    and xconfigtaxesgroups.regionid = <<TAXREGION>>
                                    left join xconfigtaxes ON xconfigtaxesgroups.taxid = xconfigtaxes.id
    				                LEFT JOIN ItemsExtraFields as IEF ON IEF.ItemKeyId = Items.KeyId  WHERE items.ItemType <> 15; ";

            // The token is replaced with the numeric region id as text before the query runs.
            sqlCommand = sqlCommand.Replace("<<TAXREGION>>", GlobalVars.GlobalXConfigBE.RegionId.ToString());

            DataTable tableToPrint = Db.CurrentDatabase.GetDataTable(sqlCommand);

            XCPrintSystem.PintItems(IniFile.Terminal, tableToPrint);
        }

    }

    /// <summary>
    /// Opens barcode editing for the current item. It requires a saved item: non-null with Id above
    /// zero. On platforms other than Unix this window is hidden before the barcode window opens.
    /// </summary>
    protected void OnButtonCodBarAlterClicked(XDctrButtonWT sender)
    {
        // reloadFlag is set even when the warning below stops the handler.
        this.reloadFlag = true;

        bool activeWarning = false;

        if (this._currentItem == null)
            activeWarning = true;
        else if (this._currentItem.Id <= 0)
            activeWarning = true;

        if (activeWarning)
        {
            MessageDG.ShowExclamation(this,
                Constant.ApplicationName,
                Language.Translate(13050));

            return;
        }

        if (Environment.OSVersion.Platform != PlatformID.Unix)
            HideAll();

        ItemBarcodeUI curWin = new ItemBarcodeUI(this, this._currentItem);

        curWin.ShowAll();
    }

    protected void OnButtonBarcodePrintClicked(XDctrButtonWT sender)
    {
        ItemBarcodePrintUI itemBarcodePrintUI = new ItemBarcodePrintUI(this);
        itemBarcodePrintUI.Show();
    }

    /// <summary>
    /// The parameter shadows the _currentItem field, so the argument is what is passed, along with
    /// the itemBeforeUpdate snapshot.
    /// </summary>
    private void UpdatePizzaItem(ItemBE _currentItem)
    {
        this._itemControl.UpdatePizzaItem(_currentItem, this.itemBeforeUpdate);

    }

    private void UpdateMenuItem(ItemBE _currentItem)
    {
        this._itemControl.UpdateMenuItem(_currentItem, this.itemBeforeUpdate);

    }

    /// <summary>
    /// A pizza-type item has its pizza configuration removed through PizzaConfigProvider. Any other
    /// type goes to the controller's DeletePizzaItem instead.
    /// </summary>
    private void DeletePizzaItem(ItemBE _currentItem)
    {
        if (_currentItem.ItemType == Convert.ToInt32(ItemType.Pizza))
        {
            PizzaConfigProvider _pizzaConfigProvider = new PizzaConfigProvider();
            _pizzaConfigProvider.DeletePizzaConfig(_currentItem);
        }
        else
            this._itemControl.DeletePizzaItem(_currentItem);
    }

    protected void DeleteContractItem(ItemBE item)
    {
        int temp = this._currentItem.ItemType;
        int itemType = Convert.ToInt32(ItemType.Contract);
    }
    /// <summary>
    /// Sets one printer flag on every item. The value is accepted only if positive and confirmed.
    /// It is rounded by Convert.ToInt32, which rounds halves to even, so 2.5 becomes 2. Values 1 to
    /// 20 update PRINTER1 to PRINTER20 across the whole ITEMS table; any other value does nothing.
    /// </summary>
    private void OnSetAllPrinterClicked(XDctrButtonWT button)
    {
        MacEmployeeKeyboardWT dlg = new MacEmployeeKeyboardWT(this, Language.Translate(14178), 0);

        dlg.OnOKClickedEvent += delegate (double nValue)
        {
                  if (nValue > 0)
            if (MessageDG.ShowQuestionYesNo(this.parentWindow, Constant.ApplicationName, string.Format(Language.Translate(14179), nValue.ToString())) == MessageDG.MessageResponse.Yes)
                switch (Convert.ToInt32(nValue))
                {
                    case 1:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER1 = 1;");
                        break;
                    case 2:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER2 = 1;");
                        break;
                    case 3:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER3 = 1;");
                        break;
                    case 4:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER4 = 1;");
                        break;
                    case 5:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER5 = 1;");
                        break;
                    case 6:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER6 = 1;");
                        break;
                    case 7:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER7 = 1;");
                        break;
                    case 8:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER8 = 1;");
                        break;
                    case 9:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER9 = 1;");
                        break;
                    case 10:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER10 = 1;");
                        break;
                    case 11:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER11 = 1;");
                        break;
                    case 12:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER12 = 1;");
                        break;
                    case 13:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER13 = 1;");
                        break;
                    case 14:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER14 = 1;");
                        break;
                    case 15:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER15 = 1;");
                        break;
                    case 16:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER16 = 1;");
                        break;
                    case 17:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER17 = 1;");
                        break;
                    case 18:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER18 = 1;");
                        break;
                    case 19:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER19 = 1;");
                        break;
                    case 20:
                        Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER20 = 1;");
                        break;
                    default:
                        break;
                }
        };
    }

    /// <summary>
    /// Mirror of OnSetAllPrinterClicked that writes 0 instead of 1. It uses the same 1 to 20
    /// mapping, the same rounding and a different confirmation text.
    /// </summary>
    private void OnUnsetAllPrinterClicked(XDctrButtonWT button)
    {
        MacEmployeeKeyboardWT dlg = new MacEmployeeKeyboardWT(this, Language.Translate(14178), 0);

        dlg.OnOKClickedEvent += delegate (double nValue)
        {
            if (nValue > 0)
                if (MessageDG.ShowQuestionYesNo(this.parentWindow, Constant.ApplicationName, string.Format(Language.Translate(14180), nValue.ToString())) == MessageDG.MessageResponse.Yes)
                    switch (Convert.ToInt32(nValue))
                    {
                        case 1:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER1 = 0;");
                            break;
                        case 2:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER2 = 0;");
                            break;
                        case 3:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER3 = 0;");
                            break;
                        case 4:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER4 = 0;");
                            break;
                        case 5:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER5 = 0;");
                            break;
                        case 6:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER6 = 0;");
                            break;
                        case 7:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER7 = 0;");
                            break;
                        case 8:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER8 = 0;");
                            break;
                        case 9:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER9 = 0;");
                            break;
                        case 10:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER10 = 0;");
                            break;
                        case 11:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER11 = 0;");
                            break;
                        case 12:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER12 = 0;");
                            break;
                        case 13:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER13 = 0;");
                            break;
                        case 14:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER14 = 0;");
                            break;
                        case 15:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER15 = 0;");
                            break;
                        case 16:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER16 = 0;");
                            break;
                        case 17:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER17 = 0;");
                            break;
                        case 18:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER18 = 0;");
                            break;
                        case 19:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER19 = 0;");
                            break;
                        case 20:
                            Db.CurrentDatabase.ExecuteCommand("UPDATE ITEMS SET PRINTER20 = 0;");
                            break;
                        default:
                            break;
                    }

        };

    }

    /// <summary>
    /// Fills the batch and serial-number combos from their providers. Each combo starts with a
    /// placeholder row, so combo index i above 0 maps to list[i-1]. A null list leaves only the
    /// placeholder.
    /// </summary>
    private void LoadBatchAndSerialNumbers()
    {
        try
        {
            // Lote
            this._batchList = new BatchTypeProvider().GetAll();

            // Número de Serie
            this._serialTypeNumberList = new SerialNumberTypeProvider().GetAll();

            List<string> lbList = new List<string> { Language.Translate(10493) };

            List<string> lbList2 = new List<string> { Language.Translate(10493) };

            if (this._batchList != null)
                lbList.AddRange(this._batchList.Select(x => x.Description));

            this._cmbBatch.ModifyList(lbList.ToArray());

            if (this._serialTypeNumberList != null)
                lbList2.AddRange(this._serialTypeNumberList.Select(x => x.Description));

            this._cmbSerialNumber.ModifyList(lbList2.ToArray());


            // Both combos start on the placeholder row. If anything above throws, the error is
            // logged and these selections are not made.
            this._cmbBatch.Active = 0;
            this._cmbSerialNumber.Active = 0;
        }
        catch (Exception ex)
        {
            Log.Write(ex);
        }
    }

    /// <summary>
    /// Picks an item for the composition entries. The found key fills the key field, then a lookup
    /// by the trimmed key fills the description. Focus moves to quantity only when the item exists;
    /// otherwise the description is blanked.
    /// </summary>
    protected void OnButtonSearchCompositionClicked(XDctrButtonWT button)
    {
        try
        {
            ItemSearchUI itemSearchUI = new ItemSearchUI(this, "", false, false);
            string temp = itemSearchUI.SelectItem();
            this.ShowAll();
            if (temp != "")
            {
                this._entryItemCompositionKeyId.Text = temp;
                ItemBE itemByKey = this._itemControl.Get(this._entryItemCompositionKeyId.Text.Trim());
                if (itemByKey != null)
                {
                    this._entryItemCompositionDescription.Text = itemByKey.Description;
                    this._entryItemCompositionQuantity.GrabFocus();
                }
                else
                    this._entryItemCompositionDescription.Text = "";
            }
        }
        catch (Exception ex)
        {
            Log.Write(ex);
        }
    }
}
}
