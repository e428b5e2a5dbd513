/*
 * Shows the sale lines recorded for one table in a modal window, taken from two temporary document
 * sources and listed in a sortable grid. The constructor lays out the window and a spinner, then
 * starts a background thread that runs ViewTabel. ViewTabel calls LoadLists to fill tmpList, then
 * builds the grid over tmpList on the main loop and puts it in place of the spinner. The three
 * view buttons share tmpList: each reloads it through LoadLists and gives the grid either the
 * whole list or the part split by whether CreationDate is later than DateTime.MinValue. A table
 * number of zero closes the window instead of loading anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gdk;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = Gdk.Key;
using Window = Gtk.Window;
using XRest;

namespace XRest
{
    /// <summary>
    /// Full-screen-sized utility window, modal and transient for the caller's window, that lists
    /// one table's movements.
    /// </summary>
    public class TabelMovementsDG : Gtk.Window
    {
        private Fixed _MainFixed;
        private Fixed _MainFixed2;
        private XDctrButtonWT ExitButton;
        private Gtk.Image _SpinImage;
        private readonly SalesDocumentProvider _salesDocumentProvider;
        /// <summary>
        /// Merged lines from both sources. Each LoadLists call replaces it with a new list, and the
        /// grid is first built over this instance.
        /// </summary>
        private List<DocumentBodyBE> tmpList;
        private List<DocumentBodyBE> tmpFilter;

        private Thread thViewResult;

        private Dialog win;

        private XDctrNumbersWT _TabelNumber;

        private XDctrButtonWT _ExitButton;
        private XDctrButtonWT _KeybordButton;
        private XDctrButtonWT _OKButton;

        private DataGridList<DocumentBodyBE> Tabel1;
        private HBox hboxButtons;

        private XDctrButtonWT buttonViewAll;
        private XDctrButtonWT buttonViewNew;
        private XDctrButtonWT buttonViewRegistered;
        /// <summary>
        /// Table whose lines are loaded. Zero makes ViewTabel close the window without loading.
        /// </summary>
        private int _tabel;

        public TabelMovementsDG(Window parent, int Tabel) : base(Gtk.WindowType.Toplevel)
        {
            _salesDocumentProvider = new SalesDocumentProvider();
            _tabel = Tabel;
            this.Decorated = false;
            this.WidthRequest = ViewUtils.scale(1024);
            this.HeightRequest = ViewUtils.scaleHeight(768);
            this.WindowPosition = WindowPosition.CenterAlways;
            this.TypeHint = WindowTypeHint.Utility;
            this.TransientFor = parent;
            Modal = true;
            // The setting is trimmed and upper-cased before comparing, so a value such as "
            // fullscreen " also switches to full screen.
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
            {
                Fullscreen();
            }

            _MainFixed = new Fixed();
            _MainFixed.WidthRequest = ViewUtils.scale(1024);
            _MainFixed.HeightRequest = ViewUtils.scaleHeight(768);
            Add(_MainFixed);

            SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            hboxButtons = new HBox();
            hboxButtons.HeightRequest = ViewUtils.scaleHeight(45);
            hboxButtons.WidthRequest = ViewUtils.scale(1024);
            // The button row sits near the bottom edge, below the grid, which is placed at height
            // 40 with a height of 650.
            _MainFixed.Put(hboxButtons, 0, ViewUtils.scaleHeight(708));

            var fixed1 = new Fixed();
            // Right-hand spacer, half of the width left beside the 974-wide grid; at a scale of
            // one this gives (1024 - 974) / 2 = 25.
            fixed1.WidthRequest = ( ViewUtils.scale(1024) - ViewUtils.scale(974) ) / 2;
            fixed1.HasWindow = false;
            // PackEnd fills from the right, so the spacer is rightmost, then Exit, All and
            // Registered, with New furthest left.
            hboxButtons.PackEnd(fixed1, false, false, 0);

            ExitButton = new XDctrButtonWT(ButtonType.Cancel);
            ExitButton.HeightRequest = ViewUtils.scaleHeight(45);
            ExitButton.Clicked += HandleExitButtonClicked;
            hboxButtons.PackEnd(ExitButton, false, false, 6);

            buttonViewAll = new XDctrButtonWT(ButtonType.Details);
            buttonViewAll.Text = Language.Translate(14208);
            buttonViewAll.HeightRequest = ViewUtils.scaleHeight(45);
            buttonViewAll.Clicked += OnButtonViewAllClicked;
            hboxButtons.PackEnd(buttonViewAll, false, false, 6);

            buttonViewRegistered = new XDctrButtonWT(ButtonType.Details);
            buttonViewRegistered.Text = Language.Translate(14209);
            buttonViewRegistered.HeightRequest = ViewUtils.scaleHeight(45);
            buttonViewRegistered.Clicked += OnButtonViewRegistered;
            hboxButtons.PackEnd(buttonViewRegistered, false, false, 6);

            buttonViewNew = new XDctrButtonWT(ButtonType.Details);
            buttonViewNew.Text = Language.Translate(14210);
            buttonViewNew.HeightRequest = ViewUtils.scaleHeight(45);
            buttonViewNew.Clicked += OnButtonViewNewClicked;
            hboxButtons.PackEnd(buttonViewNew, false, false, 6);

            _SpinImage = new Gtk.Image();
            _SpinImage.HeightRequest = ViewUtils.scaleHeight(768);
            _SpinImage.WidthRequest = ViewUtils.scale(1024);
            _MainFixed.Put(_SpinImage, 0, 0);

            // The animated spinner covers the whole window until ViewTabel removes it and puts the
            // grid in its place.
            _SpinImage.PixbufAnimation = new PixbufAnimation(Constant.PathImageControls + "spinner.gif");

            ShowAll();

            try
            {
                // Loading runs on a separate thread so the window and spinner appear at once. The
                // buttons' handlers do nothing until Tabel1 is assigned, on the main loop once
                // this thread has loaded the lines.
                ThreadStart dataViewThread = delegate { ViewTabel(); };
                thViewResult = new Thread((dataViewThread));
                thViewResult.Start();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        private void OnButtonViewNewClicked(XDctrButtonWT button)
        {
            if (Tabel1 == null) return;
            // The lines are read again from the provider on the main thread, so the filter sees
            // the current state rather than the first load.
            LoadLists();
            // Lines whose CreationDate is still DateTime.MinValue or earlier count as new.
            // ModifyList receives a fresh filtered list, and ReConnectData refreshes the view.
            Tabel1.ModifyList(tmpList.Where(o => o.CreationDate <= DateTime.MinValue).ToList());
            Tabel1.ReConnectData();
        }

        private void OnButtonViewRegistered(XDctrButtonWT button)
        {
            if (Tabel1 == null) return;
            LoadLists();
            // The complement of the New filter: only lines whose CreationDate is set beyond
            // DateTime.MinValue.
            Tabel1.ModifyList(tmpList.Where(o => o.CreationDate > DateTime.MinValue).ToList());
            Tabel1.ReConnectData();
        }

        private void OnButtonViewAllClicked(XDctrButtonWT button)
        {
            if (Tabel1 == null) return;
            LoadLists();
            // The whole reloaded list is passed in as it is, with no copy.
            Tabel1.ModifyList(tmpList);
            Tabel1.ReConnectData();
        }

        protected void HandleKeybordButtonClicked(object sender)
        {
            // The keyboard is modal over this window. Its OK handler is attached after ShowAll and
            // receives the typed value.
            EmployeeKeyboardWT Keyboard = new EmployeeKeyboardWT("", this) { Modal = true };
            Keyboard.ShowAll();
            Keyboard.OnOKClickedEvent += new EmployeeKeyboardWT.OnOKClicked(OnOKClickedEvent);
        }

        protected void OnOKClickedEvent(double Value)
        {
            // The cast truncates toward zero, so a typed 12.7 becomes "12".
            _TabelNumber.Text = ((int)Value).ToString();
        }

        protected void OnExitButtonClicked(object sender)
        {
            // Closes the dialog held in win and sets the table number to zero, which would make a
            // later ViewTabel close this window.
            win.Destroy();
            win.Dispose();
            _tabel = 0;
        }

        protected void HandleExitButtonClicked(object sender)
        {
            // Closes this window. The loading thread can still be running, because nothing stops
            // it here.
            this.Destroy();
            this.Dispose();
        }

        private void ViewTabel()
        {
            // With no table there is nothing to load. Destroy is queued on the main loop because
            // this method runs on the loading thread.
            if (_tabel == 0)
            {
                Application.Invoke(delegate
                {
                    this.Destroy();
                    this.Dispose();
                });
                return;
            }

            // The data is loaded off the main thread while the spinner keeps animating, and the
            // grid is built and swapped in on the main loop.
            LoadLists();
            string[] headers;
            // Each header reads "label,property,alignment". The Bar program gets 17 columns. The
            // other layout has 21, adding Terminal, Bar, the employee name and the sale zone.
            if (SolroMex.XDProgram == XDProg.Bar)
            {
                headers = new string[]
                          {
                              Language.Translate(10151) + ",CreationDateDate,left",
                              Language.Translate(10152) + ",CreationDateHour,left",
                              Language.Translate(10312) + ",ItemKeyId,right",
                              Language.Translate(70) + ",ItemDescription,left",
                              Language.Translate(10302) + ",QuantityHolder,right",
                              Language.Translate(10303) + ",RetailPriceHolder,right",
                              Language.Translate(10203) + ",Total,right",
                              Language.Translate(14013) + ",OriginalCurrencyKeyId,right",
                              Language.Translate(10304) + ",Number,right",
                              Language.Translate(10305) + ",TaxValue,right",
                              Language.Translate(10306) + ",PaymentType,right",
                              Language.Translate(10307) + ",ItemType,right",
                              Language.Translate(10308) + ",CreationUserId,right",
                              Language.Translate(10309) + ",CloseUserId,right",
                              Language.Translate(72) + ",ItemGroupId,right",
                              Language.Translate(10310) + ",SerieId,right",
                              Language.Translate(10311) + ",Shift,right"
                          };
            }
            else
            {
                headers = new string[]
                          {
                              "Terminal,Terminal,left",
                              "Bar,Bar,left",
                              "EMP,UsernameHolder,left",
                              Language.Translate(10151) + ",CreationDateDate,left",
                              Language.Translate(10152) + ",CreationDateHour,left",
                              Language.Translate(10301) + ",SaleZoneAreaObjectId,right",
                              Language.Translate(10312) + ",ItemKeyId,right",
                              Language.Translate(70) + ",ItemDescription,left",
                              Language.Translate(10302) + ",QuantityHolder,right",
                              Language.Translate(10303) + ",RetailPriceHolder,right",
                              Language.Translate(10203) + ",Total,right",
                              Language.Translate(14013) + ",OriginalCurrencyKeyId,right",
                              Language.Translate(10304) + ",Number,right",
                              Language.Translate(10305) + ",TaxValue,right",
                              Language.Translate(10306) + ",PaymentType,right",
                              Language.Translate(10307) + ",ItemType,right",
                              Language.Translate(10308) + ",CreationUserId,right",
                              Language.Translate(10309) + ",CloseUserId,right",
                              Language.Translate(72) + ",ItemGroupId,right",
                              Language.Translate(10310) + ",SerieId,right",
                              Language.Translate(10311) + ",Shift,right"
                          };
            }
            // The grid is created, and the spinner is removed and disposed before the grid is put
            // in its place. This runs on the main loop because Gtk widget changes must happen there.
            Application.Invoke(delegate
                               {
                                   Tabel1 = new DataGridList<DocumentBodyBE>(tmpList, headers);
                                   Tabel1.HeightRequest = ViewUtils.scaleHeight(650);
                                   Tabel1.WidthRequest = ViewUtils.scale(974);
                                   Tabel1.SetTextFont("Arial " + ViewUtils.scale(18));
                                   Tabel1.SetDataGridLines(TreeViewGridLines.Both);
                                   Tabel1.SetSortableAndReordenable(true, true);
                                   Tabel1.SetColumnsResizable(true);
                                   Tabel1.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
                                   _MainFixed.Remove(_SpinImage);
                                   _SpinImage.Dispose();
                                   _MainFixed.Put(Tabel1, ViewUtils.scale(30), ViewUtils.scaleHeight(40));
                                   _MainFixed.ShowAll();
                                   this.ShowAll();
                               });
        }

        public void LoadLists()
        {
            tmpList = new List<DocumentBodyBE>();
            List<DocumentBodyBE> _tmpListB = new List<DocumentBodyBE>();

            // Lines from the shared tables source come first, then those from the source named for
            // this terminal. Both are filtered by the same table number.
            tmpList = _salesDocumentProvider.GetAllTableDocuments("TmpDocumentsTables", _tabel, false);
            _tmpListB = _salesDocumentProvider.GetAllTableDocuments("TmpDocumentsBodys" + IniFile.Terminal, _tabel, false);

            tmpList.AddRange(_tmpListB);

            int j = 0;
            // Properties are set on the list's own elements and the list itself is not changed, so
            // the foreach can go on over it. tmpList[j] is the same object as listBody.
            foreach (var listBody in tmpList)
            {
                // Totals are shown without sign and rounded to two decimals: -7.456 becomes 7.46.
                tmpList[j].Total = Math.Round(Math.Abs(listBody.Total), 2);
                // Quantity is shown without sign, so a returned line of -3 shows as 3.
                tmpList[j].Quantity = Math.Abs(listBody.Quantity);
                // A line whose creator is not in GlobalVars.GlobalListEmployee gets no name here,
                // and so receives the placeholder below.
                string username = GlobalVars.GlobalListEmployee.Where(u => u.Id == tmpList[j].CreationUserId).Select(u => u.Name).FirstOrDefault();
                // An employee found with an empty name also receives the placeholder.
                if (string.IsNullOrEmpty(username))
                {
                    tmpList[j].UsernameHolder = "Desconhecido";
                }
                else
                {
                    // The first employee in the list with a matching Id supplies the name.
                    tmpList[j].UsernameHolder = username;
                }

                j++;
            }
        }
    }
}
