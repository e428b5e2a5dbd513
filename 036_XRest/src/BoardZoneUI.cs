/*
 * Provides a window for editing table zones, where each row names a zone, gives its range of table
 * numbers, and sets a price table, allowed employees and terminals, and two flags per zone. The
 * constructor builds one row of named widgets per zone and fills them from
 * GlobalVars.GlobalListBoardZone. Save, LoadPages and SetEntryTotal find each widget again by its
 * name plus the row index. Save turns valid rows into BoardZoneBE objects, saves them, deletes the
 * stored zones that were not kept, refreshes the global table lists and recomputes
 * GlobalVars.GlobalMaxBoardNumber. SetEntryTotal runs while an end number is typed; it moves the
 * next row's start along and keeps the total of table numbers current.
 */
using System;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using RalnoRa.License;
using System.Linq;

namespace XRest
{

    /// <summary>
    /// The rows share the widget-name scheme "entryini" + index, "entryfin" + index,
    /// "comboPriceTable" + index, and so on. Any renamed prefix must be changed in every lookup
    /// that uses it.
    /// </summary>
    public class BoardZoneUI : CommonFormUI
    {

        /// <summary>
        /// Number of zone rows built so far. It sets the bounds of the loops in Save and
        /// SetEntryTotal, so it must match the rows in _contentVBox. Each New click raises it by
        /// one.
        /// </summary>
        private Int32 nZones = 6;
        // Variaveis de instancia

        private VBox _contentVBox;


        // Labels

        Label labelZona;
        Label labelMin;
        Label labelFinal;
        Label labelPrice;
        Label labelEmployee;
        HBox hbox3;
        EntryXD entryTodos;
        EntryXD entryiniTodos;
        EntryXD entryFinTodos;
        Label labelUseAlternativeTax;
        Label labelInitialUserOnly;

        /// <summary>
        /// Zones accepted on the last save. A stored zone that is not in this list is deleted.
        /// </summary>
        private List<BoardZoneBE> listBoardZone;

        PriceTableManager _priceTableManager;
        /// <summary>
        /// Same order as the price combo items after its first entry, so combo index N is list
        /// index N - 1.
        /// </summary>
        List<PriceTable> _priceTableList;

        /// <summary>
        /// Inicializa uma nova instancia da classe BoardZoneUI. 
        /// </summary>
        public BoardZoneUI(Window parentForm)
                : base(parentForm, 1024, 768, "BoardZoneUI", Language.Translate(4217))
        {

            // Order matters in this constructor. The price tables must be loaded before MyBuild
            // because AddNewZone fills each combo from them. nZones must be set before MyBuild
            // because MyBuild builds that many rows. LoadPages must run after MyBuild because it
            // finds the rows' widgets by name.
            this.Initialize(CommonFormUI.FormType.DbObjectForm, true);
            _priceTableManager = new PriceTableManager();
            _priceTableList = _priceTableManager.GetAllPriceTableHeadersList(false);
            // Always shows at least six rows, for example 6 rows when 2 zones are stored and 9
            // rows when 9 are stored, so spare rows are ready for new zones.
            nZones = GlobalVars.GlobalListBoardZone.Count > 6 ? GlobalVars.GlobalListBoardZone.Count : 6;

            this.MyBuild();
            this.DeleteEvent += new DeleteEventHandler(this.onDeleteEvent);
            this.LoadPages();
            // Only warns here while tables are in use. Save refuses to run in that state.
            if (SaleZoneAreaObjectBO.GetInstance().CountTablesInUse() > 0)
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(4218));
            }

            // Zones are removed by clearing a row's description, not by a delete button. Save
            // deletes every stored zone whose row it does not keep.
            this.FormHBoxButtons.Remove(this.FormButtonDelete);
        }

        /// <summary>
        /// Builds a header of column titles, a scrolled list of zone rows, and a footer whose three
        /// fields cannot be edited and show the totals.
        /// </summary>
        private void MyBuild()
        {

            _contentVBox = new VBox();

            HBox headBox = new HBox();


            labelZona = new Label();
            labelZona.Name = "labelZona";
            labelZona.LabelProp = Language.Translate(4224);
            labelZona.WidthRequest = ViewUtils.scale(120);
            headBox.PackStart(labelZona, false, false, 5);

            labelMin = new Label();
            labelMin.Name = "labelMin";
            labelMin.LabelProp = Language.Translate(4225);
            labelMin.WidthRequest = ViewUtils.scale(80);
            headBox.PackStart(labelMin, false, false, 5);

            labelFinal = new Label();
            labelFinal.Name = "labelFinal";
            labelFinal.LabelProp = Language.Translate(4226);
            labelFinal.WidthRequest = ViewUtils.scale(80);
            headBox.PackStart(labelFinal, false, false, 5);

            labelPrice = new Label();
            labelPrice.Name = "labelPrice";
            labelPrice.LabelProp = Language.Translate(4227);
            labelPrice.WidthRequest = ViewUtils.scale(120);
            headBox.PackStart(labelPrice, false, false, 5);

            labelEmployee = new Label();
            labelEmployee.Name = "labelEmployee";
            labelEmployee.LabelProp = Language.Translate(4228);
            labelEmployee.WidthRequest = ViewUtils.scale(95);
            headBox.PackStart(labelEmployee, false, false, 5);

            Label labelTerminal = new Label();
            labelTerminal.Name = "labelTerminal";
            labelTerminal.LabelProp = Language.Translate(1007);
            labelTerminal.WidthRequest = ViewUtils.scale(95);
            headBox.PackStart(labelTerminal, false, false, 5);

            labelUseAlternativeTax = new Label();
            labelUseAlternativeTax.Wrap = true;
            labelUseAlternativeTax.Name = "labelUseAlternativeTax";
            labelUseAlternativeTax.LabelProp = Language.Translate(40469);
            labelUseAlternativeTax.WidthRequest = ViewUtils.scale(120);
            // The alternative-tax column exists only outside Brasil and Espanha. AddNewZone uses
            // the same test for the matching checkbox, so headers and row cells stay aligned.
            if (SolroMex.ClientCountryCode != (int)CountryCode.Brasil && SolroMex.ClientCountryCode != (int)CountryCode.Espanha)
            {
                headBox.PackStart(labelUseAlternativeTax, false, false, 5);
            }


            labelInitialUserOnly = new Label();
            labelInitialUserOnly.Wrap = true;
            labelInitialUserOnly.Name = "labelInitialUserOnly";
            labelInitialUserOnly.WidthRequest = ViewUtils.scale(150);
            labelInitialUserOnly.LabelProp = Language.Translate(20338);
            headBox.PackStart(labelInitialUserOnly, false, false, 5);


            SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] {
                labelZona,
                labelMin,
                labelFinal,
                labelEmployee,
                labelTerminal,
                labelPrice,
                labelUseAlternativeTax,
                labelInitialUserOnly
            }, true, SkinUtilsUI.Font.FontSize.Paragraph1, false);

            this.Content.PackStart(headBox, false, false, 5);


            // Rows are numbered from 0 to nZones - 1. The names must have no gaps because later
            // loops look them up by index.
            for (int i = 0; i < nZones; i++)
            {
                AddNewZone(i);
            }
            // The rows scroll inside a viewport, while the header and footer stay fixed in
            // Content.
            ScrolledWindow sw = new ScrolledWindow();
            sw.Name = "ScroolBarLarge";
            sw.SetPolicy(PolicyType.Automatic, PolicyType.Automatic);
            Viewport vp = new Viewport();
            sw.Add(vp);
            vp.Add(_contentVBox);
            base.Content.PackStart(sw, true, true, 0);

            // Footer: entryTodos holds a translated caption, entryiniTodos is fixed at "1", and
            // entryFinTodos receives the total from LoadPages and SetEntryTotal.
            hbox3 = new Gtk.HBox();
            hbox3.Name = "hbox3";

            entryTodos = this.GetNewEntryText("", -1, 100, true);
            entryTodos.WidthRequest = 120;
            entryTodos.CanFocus = true;
            entryTodos.Name = "entryTodos";
            entryTodos.IsEditable = true;
            entryTodos.InvisibleChar = '●';
            entryTodos.Text = Language.Translate(12115);
            entryTodos.Sensitive = false;
            hbox3.PackStart(entryTodos, false, false, 0);

            entryiniTodos = this.GetNewEntryText("", -1, 100, true);
            entryiniTodos.WidthRequest = 80;
            entryiniTodos.CanFocus = true;
            entryiniTodos.Name = "entryiniTodos";
            entryiniTodos.IsEditable = false;
            entryiniTodos.InvisibleChar = '●';
            entryiniTodos.Xalign = 1;
            entryiniTodos.Sensitive = false;
            entryiniTodos.Text = "1";
            hbox3.PackStart(entryiniTodos, false, false, 5);

            entryFinTodos = this.GetNewEntryText("", -1, 100, true);
            entryFinTodos.WidthRequest = 80;
            entryFinTodos.CanFocus = true;
            entryFinTodos.Name = "entryFinTodos";
            entryFinTodos.IsEditable = true;
            entryFinTodos.InvisibleChar = '●';
            entryFinTodos.Xalign = 1;
            entryFinTodos.Sensitive = false;
            this.hbox3.PackStart(this.entryFinTodos, false, false, 0);
            base.Content.PackStart(hbox3, false, false, 5);

            this.ShowAll();


        }
        /// <summary>
        /// Copies each stored zone into the row with the same index. With no stored zones, it only
        /// sets the first row's start to "1".
        /// </summary>
        private void LoadPages()
        {
            if (GlobalVars.GlobalListBoardZone != null && GlobalVars.GlobalListBoardZone.Count > 0)
            {

                for (int i = 0; i < GlobalVars.GlobalListBoardZone.Count; i++)
                {
                    Widget e1 = WidgetUtil.GetElementByName(_contentVBox, "entryzona" + i.ToString());
                    Widget e2 = WidgetUtil.GetElementByName(_contentVBox, "entryini" + i.ToString());
                    Widget e3 = WidgetUtil.GetElementByName(_contentVBox, "entryfin" + i.ToString());
                    Widget eTable = WidgetUtil.GetElementByName(_contentVBox, "comboPriceTable" + i.ToString());
                    Widget eEmployee = WidgetUtil.GetElementByName(_contentVBox, "entryEmployee" + i.ToString());
                    Widget eTerminal = WidgetUtil.GetElementByName(_contentVBox, "entryTerminal" + i.ToString());
                    Widget eUseOtherTax = WidgetUtil.GetElementByName(_contentVBox, "chkUseAlternativeTax" + i.ToString());
                    Widget eInitUserOnly = WidgetUtil.GetElementByName(_contentVBox, "chkInitialUserOnly" + i.ToString());

                    // The exact GetType() comparison skips a widget whose name matches but whose
                    // type is different, so the cast that follows cannot yield null.
                    if (e1 != null && e1.GetType() == typeof(EntryXD)) (e1 as EntryXD).Text = GlobalVars.GlobalListBoardZone[i].Description;
                    if (e2 != null && e2.GetType() == typeof(EntryXD)) (e2 as EntryXD).Text = GlobalVars.GlobalListBoardZone[i].InitialValue.ToString();
                    if (e3 != null && e3.GetType() == typeof(EntryXD)) (e3 as EntryXD).Text = GlobalVars.GlobalListBoardZone[i].FinalValue.ToString();
                    // The stored price table id is turned into a combo index. An id that is not
                    // found selects entry 0.
                    if (eTable != null && eTable.GetType() == typeof(ComboBox)) (eTable as ComboBox).Active = GetListIndexByPriceTableId(GlobalVars.GlobalListBoardZone[i].ItemPrice);
                    if (eEmployee != null && eEmployee.GetType() == typeof(EntryXD)) (eEmployee as EntryXD).Text = GlobalVars.GlobalListBoardZone[i].AuthorizedEmployees;
                    if (eTerminal != null && eTerminal.GetType() == typeof(EntryXD)) (eTerminal as EntryXD).Text = GlobalVars.GlobalListBoardZone[i].AuthorizedTerminals;
                    if (eUseOtherTax != null && eUseOtherTax.GetType() == typeof(CheckButton)) (eUseOtherTax as CheckButton).Active = GlobalVars.GlobalListBoardZone[i].UseAlternativeTax;
                    if (eInitUserOnly != null && eInitUserOnly.GetType() == typeof(CheckButton)) (eInitUserOnly as CheckButton).Active = GlobalVars.GlobalListBoardZone[i].InitialUserOnly;

                    // Sets the first empty row's start to follow the last stored zone. For
                    // example, if the last zone ends at 40, the next row's start becomes 41.
                    if (i == GlobalVars.GlobalListBoardZone.Count - 1)
                    {
                        Widget e4 = WidgetUtil.GetElementByName(_contentVBox, "entryini" + (i + 1).ToString());
                        if (e4 != null && e4.GetType() == typeof(EntryXD)) (e4 as EntryXD).Text = (GlobalVars.GlobalListBoardZone[i].FinalValue + 1).ToString();
                    }
                }
                // Shows the highest stored end number. This equals SetEntryTotal's sum of range
                // sizes when the ranges run one after another from 1.
                if (entryFinTodos != null) entryFinTodos.Text = GlobalVars.GlobalListBoardZone.Max(x => x.FinalValue).ToString();
            }
            else
            {
                (WidgetUtil.GetElementByName(_contentVBox, "entryini0") as EntryXD).Text = "1";
            }
        }

        /// <summary>
        /// Reads every row, keeps the complete ones, saves them, deletes the stored zones that were
        /// not kept, and then refreshes the global board lists and closes the window. Any exception
        /// leaves the window open and reloads the zones from storage.
        /// </summary>
        public override void FormButtonSave_Clicked(XDctrButtonWT sender)
        {
            #region validacoes

            // Editing zones is blocked while any table is in use.
            if (SaleZoneAreaObjectBO.GetInstance().CountTablesInUse() > 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4219));
                return;
            }

            #endregion

            try
            {
                this.listBoardZone = new List<BoardZoneBE>();

                for (int i = 0; i < nZones; i++)
                {

                    BoardZoneBE bz;
                    // A row that has a stored zone at the same index updates that zone. A row
                    // beyond the stored count creates a new zone flagged for insert.
                    if (i < GlobalVars.GlobalListBoardZone.Count)
                    {
                        bz = GlobalVars.GlobalListBoardZone[i];
                        bz.IsNew = false;
                    }
                    else
                    {
                        bz = new BoardZoneBE();
                        bz.IsNew = true;
                    }
                    bz.Terminal = 1;

                    Widget e1 = WidgetUtil.GetElementByName(_contentVBox, "entryzona" + i.ToString());
                    Widget e2 = WidgetUtil.GetElementByName(_contentVBox, "entryini" + i.ToString());
                    Widget e3 = WidgetUtil.GetElementByName(_contentVBox, "entryfin" + i.ToString());
                    Widget eTable = WidgetUtil.GetElementByName(_contentVBox, "comboPriceTable" + i.ToString());
                    Widget eEmployee = WidgetUtil.GetElementByName(_contentVBox, "entryEmployee" + i.ToString());
                    Widget eTerminal = WidgetUtil.GetElementByName(_contentVBox, "entryTerminal" + i.ToString());
                    Widget eUseOtherTax = WidgetUtil.GetElementByName(_contentVBox, "chkUseAlternativeTax" + i.ToString());
                    Widget eInitUserOnly = WidgetUtil.GetElementByName(_contentVBox, "chkInitialUserOnly" + i.ToString());

                    if (e1 != null && e1.GetType() == typeof(EntryXD)) bz.Description = (e1 as EntryXD).Text;
                    if (e2 != null && e2.GetType() == typeof(EntryXD))
                    {
                        // A blank or zero start is kept only for row 0, which is forced to 1.
                        // Non-numeric text makes Convert.ToInt32 throw, which goes to the catch
                        // below.
                        if (!string.IsNullOrEmpty((e2 as EntryXD).Text) && Convert.ToInt32((e2 as EntryXD).Text) != 0)
                        {
                            bz.InitialValue = Convert.ToInt32((e2 as EntryXD).Text);
                        }
                        else if (i == 0)
                        {
                            bz.InitialValue = 1;
                        }
                    }

                    // The end number is checked only when it is non-zero. It must not be less than
                    // the row's start, for example 10 to 5 throws message 8601. Equal values form
                    // a zone with one table.
                    if (e3 != null && e3.GetType() == typeof(EntryXD) && !string.IsNullOrEmpty((e3 as EntryXD).Text) && Convert.ToInt32((e3 as EntryXD).Text) != 0)
                    {
                        if (e2 != null && e2.GetType() == typeof(EntryXD) && Convert.ToInt32((e3 as EntryXD).Text) >= Convert.ToInt32((e2 as EntryXD).Text))
                        {
                            bz.FinalValue = Convert.ToInt32((e3 as EntryXD).Text);
                        }
                        else
                        {
                            throw new Exception(Language.Translate(8601));
                        }
                    }
                    if (eTable != null && eTable.GetType() == typeof(ComboBox))
                    {
                        bz.ItemPrice = GetPriceTableIdFromComboBox(eTable as ComboBox);
                    }
                    if (eEmployee != null && eEmployee.GetType() == typeof(EntryXD))
                    {
                        // Employee and terminal fields must match the pattern shown in the
                        // message, such as "1,3,7..10".
                        if (!Function.ValidateBoardEmployeePatternString((eEmployee as EntryXD).Text))
                        {
                            MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4220) + "1." + "\n" + Language.Translate(4221) + "\n" + Language.Translate(4222) + " 1,3,7..10");
                            // Before this early return, the global zone list is reloaded from
                            // storage, so the list again matches the stored data and nothing is
                            // saved.
                            GlobalVars.GlobalListBoardZone = new BoardZoneProvider().GetAll();
                            return;
                        }
                        else
                        {
                            bz.AuthorizedEmployees = (eEmployee as EntryXD).Text;
                        }
                    }
                    if (eTerminal != null && eTerminal.GetType() == typeof(EntryXD))
                    {
                        if (!Function.ValidateBoardEmployeePatternString((eTerminal as EntryXD).Text))
                        {
                            MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(38397) + "1." + "\n" + Language.Translate(38398) + "\n" + Language.Translate(4222) + " 1,3,7..10");
                            GlobalVars.GlobalListBoardZone = new BoardZoneProvider().GetAll();
                            return;
                        }
                        else
                        {
                            bz.AuthorizedTerminals = (eTerminal as EntryXD).Text;
                        }
                    }
                    if (eUseOtherTax != null && eUseOtherTax.GetType() == typeof(CheckButton))
                    {
                        bz.UseAlternativeTax = (eUseOtherTax as CheckButton).Active;
                    }
                    if (eInitUserOnly != null && eInitUserOnly.GetType() == typeof(CheckButton))
                    {
                        bz.InitialUserOnly = (eInitUserOnly as CheckButton).Active;
                    }


                    // A row is kept only when it has a description and a non-zero start and end.
                    // Spare empty rows are ignored.
                    if (!string.IsNullOrEmpty(bz.Description) && bz.InitialValue != 0 && bz.FinalValue != 0)
                    {
                        this.listBoardZone.Add(bz);
                    }

                }
                var manager = new BoardZoneProvider();

                foreach (var z in this.listBoardZone)
                {
                    // The IsNew flag set above decides whether Save creates a zone or updates one.
                    manager.Save(z, z.IsNew);
                }
                // Stored zones whose rows were not kept are deleted.
                for (int j = 0; j < GlobalVars.GlobalListBoardZone.Count; j++)
                {
                    // For example, with 3 stored zones where the second row's description was
                    // cleared, only that zone is missing from listBoardZone and is deleted.
                    if (!this.listBoardZone.Contains(GlobalVars.GlobalListBoardZone[j]))
                    {
                        manager.Delete(GlobalVars.GlobalListBoardZone[j]);
                    }
                }

                // The zones are reloaded first, because the board lists and buttons that are
                // rebuilt next come from the saved data.
                GlobalVars.GlobalListBoardZone = manager.GetAll();
                GlobalVars.GlobalListBoardsBD = SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObjectFaster();
                GlobalVars.GlobalListAllBoards = TablesBO.GetInstance().CreateListAllBoards();

                TablesBO.GetInstance().InitializeAllButtons();

                int nTables = GlobalVars.GlobalListAllBoards.Count;
                // Sets the table-number ceiling: int.MaxValue for RestauranteSlave, 200 for Bar,
                // otherwise the board count. When MaxTableNumber is set, the count is capped by
                // it.
                if (SolroMex.XDProgram == XDProg.RestauranteSlave)
                {
                    GlobalVars.GlobalMaxBoardNumber = int.MaxValue;
                }
                else if (SolroMex.XDProgram == XDProg.Bar)
                {
                    GlobalVars.GlobalMaxBoardNumber = 200;
                }
                else if (SolroMex.MaxTableNumber == 0)
                {
                    GlobalVars.GlobalMaxBoardNumber = nTables;
                }
                else
                {
                    GlobalVars.GlobalMaxBoardNumber = nTables;
                    // For example, with 50 boards and MaxTableNumber 30, the ceiling is 30. With
                    // 20 boards it stays 20.
                    GlobalVars.GlobalMaxBoardNumber = nTables > SolroMex.MaxTableNumber ? SolroMex.MaxTableNumber : nTables;
                }

                // Closes the window only after a save that succeeds.
                this.onDeleteEvent(this, null);

            }
            catch (Exception ex)
            {
                // The message shown is the exception text, such as the translated range error
                // thrown above.
                Log.Write(ex);
                MessageDG.ShowInfo(this, Constant.ApplicationName, ex.Message);
                // The reload has its own try, so a failure while reloading is only logged and does
                // not escape the handler.
                try
                {
                    GlobalVars.GlobalListBoardZone = new BoardZoneProvider().GetAll();
                }
                catch (Exception reloadEx)
                {
                    Log.Write(reloadEx);
                }
            }


        }

        /// <summary>
        /// Exit closes the window without saving. Changes made to the rows are dropped.
        /// </summary>
        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            this.onDeleteEvent(this, null);
        }
        public override void FormButtonDelete_Clicked(XDctrButtonWT button)
        {

        }

        public override void FormButtonNew_Clicked(XDctrButtonWT button)
        {
            // The new row's index is the previous count, which keeps names continuous. Its start
            // follows the previous row's end, and other rows keep their current values.
            nZones++;
            AddNewZone(nZones - 1);
        }

        

        /// <summary>
        /// Handles focus-out and key-release on each row's end field. It keeps the field numeric,
        /// moves the next row's start to follow the edited end, and shows the total count of table
        /// numbers in the footer.
        /// </summary>
        private void SetEntryTotal(object sender, EventArgs args)
        {
            try
            {
                // Each non-digit found removes the text's last character. Because key-release runs
                // after each keystroke, typing "12a" leaves "12".
                for (int j = 0; j < (sender as EntryXD).Text.Length; j++)
                {
                    if (!Char.IsNumber((sender as EntryXD).Text[j]))
                    {
                        (sender as EntryXD).Text = (sender as EntryXD).Text.Substring(0, (sender as EntryXD).Text.Length - 1);
                    }
                }

                // Adds up the size of each row range whose start and end are both positive. For
                // example, rows 1–20 and 21–35 give 20 + 15 = 35.
                int tot = 0;
                for (int i = 0; i < nZones; i++)
                {
                    Widget e2 = WidgetUtil.GetElementByName(_contentVBox, "entryini" + i.ToString());
                    Widget e3 = WidgetUtil.GetElementByName(_contentVBox, "entryfin" + i.ToString());

                    if (e2 != null && e3 != null &&
                        e2.GetType() == typeof(EntryXD) && e3.GetType() == typeof(EntryXD) &&
                        (e2 as EntryXD).GetInteger() > 0 && (e3 as EntryXD).GetInteger() > 0)
                    {
                        tot = tot + (e3 as EntryXD).GetInteger() - (e2 as EntryXD).GetInteger() + 1;
                        // When the edited field is this row's end, the next row's start is updated
                        // before the loop reaches that row. For example, changing row 0's end to
                        // 25 sets row 1's start to 26, and the total then uses 26.
                        if ((sender as EntryXD).Name == e3.Name && i + 1 < nZones)
                        {
                            Widget e22 = WidgetUtil.GetElementByName(_contentVBox, "entryini" + (i + 1).ToString());

                            if (e22 != null && e22.GetType() == typeof(EntryXD))
                            {
                                (e22 as EntryXD).Text = ((e3 as EntryXD).GetInteger() + 1).ToString();
                            }
                        }
                    }
                }
                // The footer shows the sum of range sizes, which then drives the table-number
                // ceiling below under the same program rules as Save.
                entryFinTodos.Text = tot.ToString();

                if (!String.IsNullOrEmpty(entryFinTodos.Text))
                {
                    if (SolroMex.XDProgram == XDProg.RestauranteSlave)
                    {
                        GlobalVars.GlobalMaxBoardNumber = int.MaxValue;
                    }
                    else if (SolroMex.XDProgram == XDProg.Bar)
                    {
                        GlobalVars.GlobalMaxBoardNumber = 200;
                    }
                    else if (SolroMex.MaxTableNumber == 0)
                    {
                        GlobalVars.GlobalMaxBoardNumber = Convert.ToInt32(entryFinTodos.Text);
                    }
                    else
                    {
                        // In this branch, the total goes to GlobalMaxBoardNumber and the value
                        // capped by MaxTableNumber goes to GlobalBoardNumber.
                        GlobalVars.GlobalMaxBoardNumber = Convert.ToInt32(entryFinTodos.Text);
                        GlobalVars.GlobalBoardNumber = GlobalVars.GlobalMaxBoardNumber > SolroMex.MaxTableNumber ? SolroMex.MaxTableNumber : GlobalVars.GlobalMaxBoardNumber;
                    }
                }
            }
            catch (Exception ex)
            {

                // Errors during typing are only logged, so the window stays usable.
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Handles the window close and is also called directly by Save and Exit with null
        /// arguments. It destroys the window.
        /// </summary>
        private void onDeleteEvent(object o, DeleteEventArgs args)
        {
            this.Destroy();
        }
        /// <summary>
        /// Builds one zone row and adds it to _contentVBox. Each widget name ends with zoneNumber,
        /// which the lookups elsewhere rely on.
        /// </summary>
        private void AddNewZone(int zoneNumber)
        {
            HBox zone = new HBox();

            EntryXD entryNome = this.GetNewEntryText("", -1, 100, true);
            entryNome.CanFocus = true;
            entryNome.Name = "entryZona" + zoneNumber.ToString();
            entryNome.IsEditable = true;
            entryNome.InvisibleChar = '●';
            entryNome.WidthRequest = ViewUtils.scale(120);
            zone.PackStart(entryNome, false, false, 5);

            // The start field cannot take focus or be edited by the user. Its value comes only
            // from the previous row's end, set here, in LoadPages and in SetEntryTotal.
            EntryXD entryini = this.GetNewEntryInt(0, false, -1, true);
            entryini.CanFocus = false;
            entryini.Sensitive = false;
            entryini.Name = "entryini" + zoneNumber.ToString();
            entryini.IsEditable = true;
            entryini.InvisibleChar = '●';
            entryini.Xalign = 1;
            entryini.WidthRequest = ViewUtils.scale(80);
            zone.PackStart(entryini, false, false, 5);

            EntryXD entryFim = this.GetNewEntryInt(0, false, -1, true);
            entryFim.CanFocus = true;
            entryFim.Name = "entryfin" + zoneNumber.ToString();
            entryFim.IsEditable = true;
            entryFim.InvisibleChar = '●';
            entryFim.Xalign = 1;
            entryFim.WidthRequest = ViewUtils.scale(80);
            entryFim.FocusOutEvent += this.SetEntryTotal;
            entryFim.KeyReleaseEvent += this.SetEntryTotal;
            zone.PackStart(entryFim, false, false, 5);

            // Entry 0 is the translated item that stands for no price table. The price tables
            // follow it in _priceTableList order, which the two index helpers below rely on.
            ComboBox comboPriceTable = ComboBox.NewText();
            comboPriceTable.Name = "comboPriceTable" + zoneNumber.ToString();
            comboPriceTable.WidthRequest = ViewUtils.scale(120);
            comboPriceTable.AppendText(Language.Translate(12333));
            for (int i = 0; i < this._priceTableList.Count; i++)
            {
                comboPriceTable.AppendText(this._priceTableList[i].Description);
            }
            zone.PackStart(comboPriceTable, false, false, 5);

            EntryXD entryEmployee = GetNewEntryText("", -1, 100, true);
            entryEmployee.CanFocus = true;
            entryEmployee.Name = "entryEmployee" + zoneNumber.ToString();
            entryEmployee.IsEditable = true;
            entryEmployee.InvisibleChar = '●';
            entryEmployee.WidthRequest = ViewUtils.scale(95);
            zone.PackStart(entryEmployee, false, false, 5);

            EntryXD entryTerminal = GetNewEntryText("", -1, 100, true);
            entryTerminal.CanFocus = true;
            entryTerminal.Name = "entryTerminal" + zoneNumber.ToString();
            entryTerminal.IsEditable = true;
            entryTerminal.InvisibleChar = '●';
            entryTerminal.WidthRequest = ViewUtils.scale(95);
            zone.PackStart(entryTerminal, false, false, 5);


            CheckButton chkUseAlternativeTax = new Gtk.CheckButton();
            chkUseAlternativeTax.WidthRequest = ViewUtils.scale(95);
            chkUseAlternativeTax.CanFocus = true;
            chkUseAlternativeTax.Name = "chkUseAlternativeTax" + zoneNumber.ToString();
            // Outside Brasil and Espanha the checkbox is added to the row. Otherwise it is never
            // packed, so it is not part of _contentVBox, and Save leaves UseAlternativeTax
            // unchanged.
            if (SolroMex.ClientCountryCode != (int)CountryCode.Brasil && SolroMex.ClientCountryCode != (int)CountryCode.Espanha)
            {
                zone.PackStart(chkUseAlternativeTax, true, false, 5);
            }

            CheckButton chkInitUserOnly = new Gtk.CheckButton();
            chkInitUserOnly.WidthRequest = ViewUtils.scale(95);
            chkInitUserOnly.CanFocus = true;
            chkInitUserOnly.Name = "chkInitialUserOnly" + zoneNumber.ToString();
            zone.PackStart(chkInitUserOnly, true, false, 5);

            // An empty Fixed packed at the row's end takes up the spare width.
            Fixed f = new Fixed();
            zone.PackEnd(f, true, false, 5);

            this._contentVBox.PackStart(zone, false, false, 5);

            this._contentVBox.ShowAll();
            // For example, a row added after one that ends at 40 starts at 41. If the previous end
            // is not positive, the start is left unchanged.
            if (zoneNumber > 0)
            {
                Widget prevFin = WidgetUtil.GetElementByName(_contentVBox, "entryfin" + (zoneNumber - 1).ToString());
                if (prevFin != null && prevFin.GetType() == typeof(EntryXD) && (prevFin as EntryXD).GetInteger() > 0) entryini.Text = ((prevFin as EntryXD).GetInteger() + 1).ToString();
            }

        }

        /// <summary>
        /// Turns the selected combo index into a price table id. Index 0, or -1 when nothing is
        /// selected, gives id 0. Index 2 gives the Id of _priceTableList[1].
        /// </summary>
        private Int32 GetPriceTableIdFromComboBox(ComboBox combo)
        {
            Int32 id = 0;
            if (combo != null && combo.Active > 0)
            {
                id = _priceTableList[combo.Active - 1].Id;
            }
            return id;
        }

        /// <summary>
        /// This is the inverse of GetPriceTableIdFromComboBox. The table at list position 0 gives
        /// combo index 1. Any id not found, including 0, gives 0, which selects the first entry.
        /// </summary>
        private Int32 GetListIndexByPriceTableId(Int32 id)
        {
            for (Int32 i = 0; i < _priceTableList.Count; i++)
            {
                if (_priceTableList[i].Id == id)
                {
                    return i + 1;
                }
            }
            return 0;
        }
    }
}
