/*
 * A modal, undecorated window where the user picks a price table and a board zone, then applies
 * the table to that zone. The constructor loads the price-table headers before Build fills the
 * price combo from them. It then fills the zone combo and replaces the label texts and fonts. OK
 * writes the chosen table id to GlobalFPreco and to each matching board zone, saves the zones,
 * notifies the terminals and closes; Cancel just closes. Price, ZoneNumber and Zone are set only
 * on OK.
 */
using System.Collections.Generic;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class PriceRangeFixedUI : Gtk.Window
    {
        PriceTableManager _priceTableManager;
        /// <summary>
        /// Price combo index k maps to _priceTableList[k-1]; index 0 is the all entry.
        /// </summary>
        List<PriceTable> _priceTableList;

        Gtk.VBox vbox3;
        Gtk.Table table1;
        Gtk.ComboBox comboboxPrice;
        Gtk.ComboBox comboboxZone;
        Gtk.Label labelPrice;
        Gtk.Label labelZone;
        Gtk.HBox hbox1;
        XDctrButtonWT buttonCancel;
        XDctrButtonWT buttonOk;

        /// <summary>
        /// Price is the chosen table id, or 0 for the all entry. ZoneNumber is the zone combo
        /// index, where 0 means every zone. Zone is that entry's text.
        /// </summary>
        public int Price { get; set; }
        public int ZoneNumber { get; set; }
        public string Zone { get; set; }

        // Build the window
        public PriceRangeFixedUI(string title, Gtk.Window parent, DialogFlags flags, params object[] button_data)
            : base(title)  
        {
            _priceTableManager = new PriceTableManager();
            // Must be loaded before Build, which appends one combo entry per table from this list.
            _priceTableList = _priceTableManager.GetAllPriceTableHeadersList(true);

            this.TypeHint = WindowTypeHint.Dialog;
            this.TransientFor = parent;
            this.Modal = true;

            this.Build();

            this.SetPosition(WindowPosition.CenterAlways);

            // The zone combo holds the all entry at index 0, followed by every zone from
            // BoardZoneProvider in order.
            System.Collections.Generic.List<BoardZoneBE> boardzone = new BoardZoneProvider().GetAll();

            comboboxZone.AppendText(Language.Translate(12115)); // Todas
            foreach (BoardZoneBE bz in boardzone)
            {
                comboboxZone.AppendText(bz.Description);
            }

            // With no zones the combo keeps GTK's default Active of -1, so OK skips the all-zones
            // branch and sets GlobalFPreco to 0.
            if(boardzone.Count > 0)
                comboboxZone.Active = 0;

            // Runs after Build, so this bold 18 font replaces the Paragraph1 font that Build
            // applied.
            labelPrice.ModifyFont(Pango.FontDescription.FromString("Sans Bold 18"));
            labelZone.ModifyFont(Pango.FontDescription.FromString("Sans Bold 18"));

            // Overwrites the fixed placeholder texts set in Build with translated ones.
            labelPrice.Text = Language.Translate(10760); // Preço
            labelZone.Text = Language.Translate(10763); // Zona

            buttonOk.Clicked += OnButtonOkClicked;
            buttonCancel.Clicked += OnButtonCancelClicked;

            this.Decorated = false;

            this.ShowAll();
        }

        protected void OnButtonOkClicked(object sender)
        {
            Zone = comboboxZone.ActiveText;
            ZoneNumber = comboboxZone.Active;

            // Example: with tables [A (Id 5), B (Id 9)], picking B at index 2 gives
            // _priceTableList[1].Id, which is 9.
            Price = GetPriceTableIdFromComboBox(comboboxPrice);

            // Only the all-zones choice sets the global price; a specific zone resets it to 0.
            if (comboboxZone.Active == 0)
                GlobalVars.GlobalFPreco = Price;
            else
                GlobalVars.GlobalFPreco = 0;

            var boardzoneProvider = new BoardZoneProvider();
            // The chosen zone is matched against GlobalListBoardZone by description, not by index.
            // Every zone with that description is updated and saved.
            foreach(var b in GlobalVars.GlobalListBoardZone)
            {
                if (ZoneNumber == 0)
                { // Se for zona ADE atualiza todos
                    b.ItemPrice = Price;
                    boardzoneProvider.Update(b);
                }else if (b.Description == Zone)
                { // Se for a zona específica então somente atualiza a mesma
                    b.ItemPrice = Price;
                    boardzoneProvider.Update(b);
                }
            }

            TerminalProvider provider = new TerminalProvider();
            // Tells the terminals their configuration changed, once all zone updates are saved.
            provider.NotifyTerminals_Configuration();

            // The confirmation is parented to the main window because this window is destroyed
            // right after.
            MessageDG.ShowSuccess(ItemsSelectionWT.GetInstance().mainWindow, Language.Translate(10761), Language.Translate(10764)); // Confirmação, Tabela do zona definida.
            this.Destroy();
        }

        protected void OnButtonCancelClicked(object sender)
        {
            // Closes without setting Price, ZoneNumber or Zone, so they keep their defaults.
            this.Destroy();
        }        

        private int GetPriceTableIdFromComboBox(Gtk.ComboBox combo)
        {
            int priceTableId = 0;

            // A null combo, the all entry (0) or no selection (-1) each give 0.
            if (combo != null && combo.Active > 0)
            {
                priceTableId = _priceTableList[combo.Active - 1].Id;
            }
            return priceTableId;
        }


        protected virtual void Build()
        {
            // Widget XRest.PriceRangeFixedUI

            
            this.Name = "XRest.PriceRangeFixedUI";
            this.Title = string.Format("PriceRangeFixedUI");
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;

            this.vbox3 = new Gtk.VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            this.vbox3.BorderWidth = ((uint)(15));

            // Container child vbox3.Gtk.Box+BoxChild
            this.table1 = new Gtk.Table(((uint)(2)), ((uint)(2)), false);
            this.table1.Name = "table1";
            this.table1.RowSpacing = ((uint)(6));
            this.table1.ColumnSpacing = ((uint)(6));
            this.table1.BorderWidth = ((uint)(6));

            this.comboboxPrice = Gtk.ComboBox.NewText();
            this.comboboxPrice.AppendText(Language.Translate(12333)); // Todas
            for (int i = 0; i < _priceTableList.Count; i++)
            {
                this.comboboxPrice.AppendText(_priceTableList[i].Description);
            }
            this.comboboxPrice.WidthRequest = 200;
            this.comboboxPrice.HeightRequest = 45;
            this.comboboxPrice.Name = "comboboxPrice";
            this.comboboxPrice.Active = 0;
            this.table1.Add(this.comboboxPrice);
            Gtk.Table.TableChild w5 = (Gtk.Table.TableChild)this.table1[this.comboboxPrice];
            w5.TopAttach = ((uint)(1));
            w5.BottomAttach = ((uint)(2));
            w5.LeftAttach = ((uint)(1));
            w5.RightAttach = ((uint)(2));
            w5.XOptions = ((Gtk.AttachOptions)(0));
            w5.YOptions = ((Gtk.AttachOptions)(0));
            // Container child table1.Gtk.Table+TableChild

            this.comboboxZone = Gtk.ComboBox.NewText();
            this.comboboxZone.WidthRequest = 200;
            this.comboboxZone.HeightRequest = 45;
            this.comboboxZone.Name = "comboboxZone";
            // The zone combo and label are added only outside the XREST program. There the zone
            // combo still sits at index 0 when zones exist, so OK updates every zone.
            if (SolroMex.XDProgram != RalnoRa.License.XDProg.XREST)
            {
                this.table1.Add(this.comboboxZone);
                Gtk.Table.TableChild w6 = (Gtk.Table.TableChild)this.table1[this.comboboxZone];
                w6.LeftAttach = ((uint)(1));
                w6.RightAttach = ((uint)(2));
                w6.XOptions = ((Gtk.AttachOptions)(0));
                w6.YOptions = ((Gtk.AttachOptions)(0));
            }
            // Container child table1.Gtk.Table+TableChild

            this.labelPrice = new Gtk.Label();
            this.labelPrice.WidthRequest = 100;
            this.labelPrice.HeightRequest = 45;
            this.labelPrice.Name = "labelPrice";
            this.labelPrice.Xalign = 0F;
            this.labelPrice.LabelProp = string.Format("Preço");
            this.table1.Add(this.labelPrice);
            Gtk.Table.TableChild w7 = (Gtk.Table.TableChild)this.table1[this.labelPrice];
            w7.TopAttach = ((uint)(1));
            w7.BottomAttach = ((uint)(2));
            w7.XOptions = ((Gtk.AttachOptions)(0));
            w7.YOptions = ((Gtk.AttachOptions)(0));
            // Container child table1.Gtk.Table+TableChild

            this.labelZone = new Gtk.Label();
            this.labelZone.WidthRequest = 100;
            this.labelZone.HeightRequest = 45;
            this.labelZone.Name = "labelZone";
            this.labelZone.Xalign = 0F;
            this.labelZone.LabelProp = string.Format("Zona");
            if (SolroMex.XDProgram != RalnoRa.License.XDProg.XREST)
            {
                this.table1.Add(this.labelZone);
                Gtk.Table.TableChild w8 = (Gtk.Table.TableChild)this.table1[this.labelZone];
                w8.XOptions = ((Gtk.AttachOptions)(0));
                w8.YOptions = ((Gtk.AttachOptions)(0));
            }
            // Container child table1.Gtk.Table+TableChild

            this.vbox3.Add(this.table1);
            Gtk.Box.BoxChild w9 = (Gtk.Box.BoxChild)this.vbox3[this.table1];
            w9.Position = 0;
            w9.Expand = false;
            w9.Fill = false;

            // Container child vbox3.Gtk.Box+BoxChild
            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            // Container child hbox1.Gtk.Box+BoxChild
            this.buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            this.buttonCancel.CanDefault = true;
            this.buttonCancel.CanFocus = true;
            this.buttonCancel.Name = "buttonCancel";
            this.hbox1.PackStart(this.buttonCancel, false, false, 5);


            this.buttonOk = new XDctrButtonWT(ButtonType.OK);
            this.buttonOk.HeightRequest = 45;
            this.buttonOk.CanDefault = true;
            this.buttonOk.CanFocus = true;
            this.buttonOk.Name = "buttonOk";
            this.hbox1.PackEnd(this.buttonOk, false, false, 5);
            this.vbox3.PackEnd(this.hbox1, false, false, 5);


            // The Fixed carries the skin background at 348 by 189 and holds vbox3 at its origin;
            // the window's default size matches it.
            Gtk.Fixed fixed2 = new Gtk.Fixed();
            fixed2.WidthRequest = 348;
            fixed2.HeightRequest = 189;
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixed2, 348, 189);

            SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { labelPrice, labelZone }, true, SkinUtilsUI.Font.FontSize.Paragraph1);

            fixed2.Put(this.vbox3, 0, 0);
            this.Add(fixed2);

            this.DefaultWidth = 348;
            this.DefaultHeight = 189;
        }
    }
}
