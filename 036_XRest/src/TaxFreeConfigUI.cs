/*
 * Edits and saves the tax-free settings in a form with OK and exit buttons. The constructor must
 * call Initialize, Build and LoadVars in that order. Build creates the widgets, and LoadVars reads
 * the stored settings, fills the combos from the exempt taxes and surety items, and copies the
 * settings into the widgets. The transaction type decides whether the exemption and surety combos
 * are enabled. On OK, the input is validated, copied back into the settings object and saved, and
 * any exception is logged and shown while the form stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class TaxFreeConfigUI : CommonFormUI
    {
        ComboBox _cmbTransationType;
        ComboBox _cmbExemptionTax;
        ComboBox _cmbSuretyTax;
        EntryXD _txtDirectoryPath;
        EntryXD _txtCompany;
        SpinButton _spRefundablePercentage;
        /// <summary>
        /// Filled in the same order as the exemption combo's entries, so a combo index is also an
        /// index into this list.
        /// </summary>
        List<XConfigTaxCodeBE> _exemptTaxIdList;
        /// <summary>
        /// Parallel in the same way to the surety combo's entries.
        /// </summary>
        List<ItemBE> _suretyTaxItemList;
        TaxFreeSettings _taxFreeSettings = new TaxFreeSettings();
        ConfigProvider _taxFreeProvider = new ConfigProvider();

        public TaxFreeConfigUI(Gtk.Window parentForm) : base(parentForm, 600, 400, "Tax Free", "Tax Free")
        {
            Initialize(CommonFormUI.FormType.OkCancelForm, true);
            Build();
            LoadVars();
        }

        private void Build()
        {
            VBox vBox = new VBox();
            HBox hBox = new HBox();

            // Each row pairs a 160-wide label with its input in its own HBox, packed without
            // expansion.
            Label labelTransationType = GetNewLabel("Tipo de transação", 160, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _cmbTransationType = GetNewCombo(200, true);
            _cmbTransationType.Changed += _cmbTransationType_Changed;

            hBox.PackStart(labelTransationType, false, false, 5);
            hBox.PackStart(_cmbTransationType, false, false, 5);
            vBox.PackStart(hBox, false, false, 5);

            hBox = new HBox();
            Label labelDirectory = GetNewLabel("Pasta para ficheiros xml", 160, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _txtDirectoryPath = GetNewEntryText(string.Empty, 250, 100, true);
            XDctrButtonWT btDirectoryOpen = new XDctrButtonWT(ButtonType.Search);
            btDirectoryOpen.Clicked += BtDirectorySearch_Clicked;
            hBox.PackStart(labelDirectory, false, false, 5);
            hBox.PackStart(_txtDirectoryPath, false, false, 5);
            hBox.PackStart(btDirectoryOpen, false, false, 5);
            vBox.PackStart(hBox, false, false, 5);


            hBox = new HBox();
            Label labelRefundablePercentage = GetNewLabel("Percentagem reembolsável", 160, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            // Starts at 0 within 0 to 100 and steps by 1; the spin button shows two decimals.
            Adjustment refundablePercentageAdjustment = new Adjustment(0, 0, 100, 1, 1, 1);
            _spRefundablePercentage = new SpinButton(refundablePercentageAdjustment, 1, 2);
            _spRefundablePercentage.WidthRequest = 200;
            hBox.PackStart(labelRefundablePercentage, false, false, 5);
            hBox.PackStart(_spRefundablePercentage, false, false, 5);
            vBox.PackStart(hBox, false, false, 5);

            hBox = new HBox();
            Label labelCompany = GetNewLabel("Empresa", 160, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _txtCompany = GetNewEntryText(string.Empty, 200, 100, true);
            hBox.PackStart(labelCompany, false, false, 5);
            hBox.PackStart(_txtCompany, false, false, 5);
            vBox.PackStart(hBox, false, false, 5);

            hBox = new HBox();
            Label labelExemptionTax = GetNewLabel("Taxa de Isenção", 160, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _cmbExemptionTax = GetNewCombo(200, true);
            hBox.PackStart(labelExemptionTax, false, false, 5);
            hBox.PackStart(_cmbExemptionTax, false, false, 5);
            vBox.PackStart(hBox, false, false, 5);

            hBox = new HBox();
            Label labelSuretyTax = GetNewLabel("Artigo de Caução", 160, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _cmbSuretyTax = GetNewCombo(200, true);
            hBox.PackStart(labelSuretyTax, false, false, 5);
            hBox.PackStart(_cmbSuretyTax, false, false, 5);
            vBox.PackStart(hBox, false, false, 5);

            Content.PackStart(vBox, false, false, 0);

            this.ShowAll();
        }

        void _cmbTransationType_Changed(object sender, EventArgs e)
        {
            // The null checks make this a no-op until LoadTaxesAndItems has created the lists, so
            // the Active = 0 set in LoadVars before that call does nothing here. The combo index
            // is cast straight to the enum. The exemption combo is enabled for both exempt-tax
            // types, and the surety combo only for the type with sureties.
            if(_exemptTaxIdList != null && _suretyTaxItemList != null && _taxFreeSettings != null)
            {
                _taxFreeSettings.TransactionType = (TaxFreeTransactionType)_cmbTransationType.Active;
                _cmbExemptionTax.Sensitive = (_taxFreeSettings.TransactionType == TaxFreeTransactionType.ReceiptWithExemptTax || _taxFreeSettings.TransactionType == TaxFreeTransactionType.ReceiptWithExemptTaxAndSureties);
                _cmbSuretyTax.Sensitive = _taxFreeSettings.TransactionType == TaxFreeTransactionType.ReceiptWithExemptTaxAndSureties;
            }   
        }

        private void BtDirectorySearch_Clicked(XDctrButtonWT button)
        {
            // The chosen folder replaces the entry text only on Accept, and the chooser is
            // destroyed on both paths.
            FileChooserDialog directoryChooser = new FileChooserDialog("Choose the Output Folder", this, FileChooserAction.SelectFolder, "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept);
            if (directoryChooser.Run() == (int)ResponseType.Accept)
            {
                _txtDirectoryPath.Text = directoryChooser.Filename;
                directoryChooser.Destroy();
            }
            else
            {
                directoryChooser.Destroy();
            }
        }

        void LoadVars()
        {
            _taxFreeSettings = new TaxFreeSettings();
            _taxFreeProvider = new ConfigProvider();
            // If the provider reports failure, any partly filled object is replaced with default
            // settings.
            if (!_taxFreeProvider.Get(_taxFreeSettings))
            {
                _taxFreeSettings = new TaxFreeSettings();
            }
            
            // Names are added in the order Enum.GetValues returns the values, so combo index N
            // stands for the Nth value. The casts from Active elsewhere rely on the enum values
            // matching those positions.
            foreach (var transactionType in Enum.GetValues(typeof(TaxFreeTransactionType)).Cast<TaxFreeTransactionType>().Distinct().Select(x => x.GetEnumDisplayName()).ToArray())
            {
                _cmbTransationType.AppendText(transactionType);
            }
            _cmbTransationType.Active = 0;

            // Must run before the two combos below are filled and before RaiseProperties, which
            // looks up stored settings in these lists.
            LoadTaxesAndItems();

            foreach (var tax in _exemptTaxIdList)
            {
                // Entries read "[Id] Description", for example "[3] " followed by the tax
                // description.
                _cmbExemptionTax.AppendText("[" + tax.Id + "] " + tax.Description);
            }

            foreach (var item in _suretyTaxItemList)
            {
                _cmbSuretyTax.AppendText("[" + item.KeyId + "] " + item.Description);
            }

            RaiseProperties();
        }

        void LoadTaxesAndItems()
        {
            // Both lists are recreated empty first, so they are never null afterwards, even when
            // there is no global item list.
            _exemptTaxIdList = new List<XConfigTaxCodeBE>();
            _suretyTaxItemList = new List<ItemBE>();

            if (GlobalVars.GlobalListItemBE != null)
            {
                _suretyTaxItemList = GlobalVars.GlobalListItemBE.Where(x => x.ItemType == (int)ItemType.TaxFreeSurety).ToList();
            };

            TaxCodeProvider _taxCodeProvider = new TaxCodeProvider();
            // A tax of the configured region is kept only when its primary tax has a zero rate and
            // the exemption key "M05".
            List<XConfigTaxCodeBE> taxes = _taxCodeProvider.GetListByRegion(GlobalVars.GlobalXConfigBE.RegionId);
            for (int i = 0; i < taxes.Count; i++)
            {
                var tax = _taxCodeProvider.GetPrimaryTax(taxes[i].Id, GlobalVars.GlobalXConfigBE.RegionId);
                if (tax.Tax == decimal.Zero && tax.ExemptionKeyId == "M05")
                {
                    _exemptTaxIdList.Add(taxes[i]);
                }
            };
        }

        /// <summary>
        /// Problems are reported by throwing, with the message then shown by FormButtonOK_Clicked,
        /// so a returned value is always true. NoReceipt skips every check. Other types need a
        /// folder, a company and the percentage check. The exempt-tax types also need an exemption
        /// selection, and the type with sureties also needs a surety item.
        /// </summary>
        bool Validate()
        {
            var transactionType = (TaxFreeTransactionType)_cmbTransationType.Active;
            if(transactionType != TaxFreeTransactionType.NoReceipt)
            {
                if(string.IsNullOrEmpty(_txtDirectoryPath.Text.Trim()))
                {
                    throw new Exception("Deve definir o directório para o ficheiro xml");
                }

                if (_spRefundablePercentage.Value < 0)
                {
                    throw new Exception("A percentagem reembolsável deve ser definida com valor superior a zero");
                }

                if (string.IsNullOrEmpty(_txtCompany.Text.Trim()))
                {
                    throw new Exception("De definir o nome da empresa");
                }

                if(transactionType == TaxFreeTransactionType.ReceiptWithExemptTax || transactionType == TaxFreeTransactionType.ReceiptWithExemptTaxAndSureties)
                {
                    if(_cmbExemptionTax.Active < 0)
                    {
                        throw new Exception("Deve definir uma taxa de Isenção");
                    }

                    if (transactionType == TaxFreeTransactionType.ReceiptWithExemptTaxAndSureties && _cmbSuretyTax.Active < 0)
                    {
                        throw new Exception("Deve definir uma taxa de Caução");
                    }
                }
            }

            return true;
        }

        void RaiseProperties()
        {
            if (_taxFreeSettings != null)
            {
                // Setting Active here raises Changed again, which writes the same type back and
                // updates the combo sensitivity. That makes no further change.
                _cmbTransationType.Active = (int)_taxFreeSettings.TransactionType;
                _txtDirectoryPath.Text = _taxFreeSettings.DefaultFilePath;
                _txtCompany.Text = _taxFreeSettings.RefundableCompany;
                _spRefundablePercentage.Value = (double)_taxFreeSettings.RefundablePercentage;
                // FindIndex gives -1 when the stored id or key is not in the list, which leaves
                // the combo with no selection. A stored VatExemptTaxId of 0, as OK writes for
                // types without exemption, also goes through this lookup.
                if (_taxFreeSettings.VatExemptTaxId >= 0)
                {
                    _cmbExemptionTax.Active = _exemptTaxIdList.FindIndex(x => x.Id == _taxFreeSettings.VatExemptTaxId);
                }
                if (!string.IsNullOrEmpty(_taxFreeSettings.SuretyItemKeyId))
                {
                    _cmbSuretyTax.Active = _suretyTaxItemList.FindIndex(x => x.KeyId == _taxFreeSettings.SuretyItemKeyId);
                }

                _cmbExemptionTax.Sensitive = (_taxFreeSettings.TransactionType == TaxFreeTransactionType.ReceiptWithExemptTax || _taxFreeSettings.TransactionType == TaxFreeTransactionType.ReceiptWithExemptTaxAndSureties);
                _cmbSuretyTax.Sensitive = _taxFreeSettings.TransactionType == TaxFreeTransactionType.ReceiptWithExemptTaxAndSureties;
            }
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            try
            {
                // Validate either returns true or throws, so invalid input goes straight to the
                // catch block.
                if (Validate())
                {
                    _taxFreeSettings.TransactionType = (TaxFreeTransactionType)_cmbTransationType.Active;
                    _taxFreeSettings.DefaultFilePath = _txtDirectoryPath.Text.Trim();
                    _taxFreeSettings.RefundableCompany = _txtCompany.Text.Trim();
                    _taxFreeSettings.RefundablePercentage = (decimal)_spRefundablePercentage.Value;

                    if (_taxFreeSettings.TransactionType == TaxFreeTransactionType.ReceiptWithExemptTax 
                        || _taxFreeSettings.TransactionType == TaxFreeTransactionType.ReceiptWithExemptTaxAndSureties)
                    {
                        // For this type, Validate has ensured Active is at least 0, and the combo
                        // entries mirror the list, so the index is in range.
                        _taxFreeSettings.VatExemptTaxId = (int)_exemptTaxIdList[_cmbExemptionTax.Active].Id;
                    }
                    else
                    {
                        // Types that don't use the exemption store 0, and types without sureties
                        // store an empty key, which clears any earlier choice.
                        _taxFreeSettings.VatExemptTaxId = 0;
                    }

                    if (_taxFreeSettings.TransactionType == TaxFreeTransactionType.ReceiptWithExemptTaxAndSureties)
                    {
                        _taxFreeSettings.SuretyItemKeyId = _suretyTaxItemList[_cmbSuretyTax.Active].KeyId;
                    }
                    else
                    {
                        _taxFreeSettings.SuretyItemKeyId = string.Empty;
                    }

                    // The form closes only after a successful save and the success message. If
                    // Save returns false, the form stays open with no message.
                    if (new ConfigProvider().Save(_taxFreeSettings))
                    {
                        MessageDG.ShowSuccess(this, "", Language.Translate(33452).ToString());
                        this.Destroy();
                    }
                }
            }
            catch (Exception ex)
            {
                // Validation messages and save exceptions end up here: they are logged, then shown
                // under translated title 63, and the form stays open.
                Log.Write(ex);
                MessageDG.ShowExclamation(this, Language.Translate(63).ToString(), ex.Message);
            }
        }

        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            // Exit only defers to CommonFormUI, and nothing is saved.
            base.FormButtonExit_Clicked(button);
        }
    }
}
