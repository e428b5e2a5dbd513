/*
 * A modal, undecorated dialog that lets the user pick one price table and returns its id through
 * Value. The table headers are loaded before Build fills the combo. The buttons answer the dialog
 * with Accept or Cancel and then destroy it.
 */
using System.Collections.Generic;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class PriceRangeUI : Gtk.Dialog
    {
        ComboBox _comboboxPrice;

        PriceTableManager _priceTableManager;
        /// <summary>
        /// Combo index k maps to _priceTableList[k-1]; index 0 is the all entry.
        /// </summary>
        List<PriceTable> _priceTableList;

        /// <summary>
        /// Set only on OK: 0 for the all entry, otherwise the chosen table's Id. As a plain
        /// property it can still be read after the dialog is destroyed.
        /// </summary>
        public int Value { get; set; }

        public PriceRangeUI(Gtk.Window parent)
            : base()
        {
            _priceTableManager = new PriceTableManager();
            // Loaded before Build so the combo can list every table.
            _priceTableList = _priceTableManager.GetAllPriceTableHeadersList(true);

            Build(parent);
        }

        private void Build(Gtk.Window parent)
        {
            this.Decorated = false;

            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Modal = true;

            this.TransientFor = parent;
            this.TypeHint = WindowTypeHint.Dialog;
            // Sizes go through the ViewUtils scaling helpers, and the background Fixed uses the
            // same scaled 300 by 200.
            this.WidthRequest = ViewUtils.scale(300);
            this.HeightRequest = ViewUtils.scaleHeight(200);

            VBox vbox3 = new Gtk.VBox ();
            vbox3.BorderWidth = (uint)ViewUtils.scaleHeight(10);
            vbox3.WidthRequest = ViewUtils.scale(300);
            vbox3.HeightRequest = ViewUtils.scaleHeight(200);

            Fixed fixed2 = new Fixed ();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixed2, ViewUtils.scale(300), ViewUtils.scaleHeight(200));

            Label labelPrice = new Gtk.Label (Language.Translate(10761)); // Confirmação
            SkinUtilsUI.Font.SetLabelFont(labelPrice, true, SkinUtilsUI.Font.FontSize.H1);

            _comboboxPrice = Gtk.ComboBox.NewText ();
            _comboboxPrice.AppendText(Language.Translate(12333)); // Todas
            for (int i = 0; i < _priceTableList.Count; i++)
            {
                _comboboxPrice.AppendText(_priceTableList[i].Description);
            }
            _comboboxPrice.WidthRequest = 300;
            _comboboxPrice.HeightRequest = 45;
            _comboboxPrice.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(12)));
            _comboboxPrice.Name = "comboboxPrice";
            // Starts on the all entry, so pressing OK without a change yields Value 0.
            _comboboxPrice.Active = 0;

            Gtk.HBox hbox2 = new Gtk.HBox(true, 6);

            XDctrButtonWT buttonNO = new XDctrButtonWT(ButtonType.Cancel);
            buttonNO.HeightRequest = 45;
            buttonNO.Clicked += OnButtonCancelClicked;

            XDctrButtonWT buttonYES = new XDctrButtonWT(ButtonType.OK);
            buttonYES.HeightRequest = 45;
            buttonYES.Clicked += OnButtonOkClicked;
            hbox2.PackEnd(buttonYES, false, false, 5);
            hbox2.PackEnd(buttonNO, false, false, 5);

            vbox3.PackStart(labelPrice, true, true, 5);
            vbox3.PackStart(_comboboxPrice, true, true, 5);
            vbox3.PackEnd(hbox2, false, true, 5);

            fixed2.Put(vbox3, 0, 0);
            this.VBox.Add(fixed2);

            this.ShowAll();
        }

        protected void OnButtonOkClicked(XDctrButtonWT sender)
        {
            Value = GetPriceTableIdFromComboBox(_comboboxPrice); 

            // Value is set before Respond, so a caller reacting to Accept already sees it.
            this.Respond((Gtk.ResponseType)ResponseType.Accept);
            this.Destroy();
        }

        protected void OnButtonCancelClicked(XDctrButtonWT sender)
        {
            this.Respond((Gtk.ResponseType)ResponseType.Cancel);
            this.Destroy();
        }

        private int GetPriceTableIdFromComboBox(Gtk.ComboBox combo)
        {
            int priceTableId = 0;

            if (combo != null && combo.Active > 0)
            {
                // For example, index 1 reads _priceTableList[0].Id, while 0 or -1 keeps the result
                // at 0.
                priceTableId = _priceTableList[combo.Active - 1].Id;
            }
            return priceTableId;
        }
    }

}
