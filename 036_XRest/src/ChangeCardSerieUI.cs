/*
 * Dialog for moving a card, found by its number through SaleZoneAreaObjectBO, to a different
 * discount series. Typing in the card-number entry starts a System.Timers timer. Once input has
 * paused, LoadSerie runs on the GTK thread and shows the card's current series in a read-only
 * combo. Both combos are built from GlobalListSeriesDiscount in its order, and OK uses the new
 * combo's position to pick the series whose id is written to the card and saved. After a save the
 * form is cleared for another card, while Cancel or Escape responds Cancel and destroys the
 * dialog. If GlobalBoardNumber is positive at construction, that number is prefilled and its
 * series loaded straight away.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

using RalnoRa.Data.Providers;

namespace XRest {

	public class ChangeCardSerieUI : Dialog {

        #region Atributes

        /// <summary>
        /// Card-number input, formatted as an integer and read back with GetInteger.
        /// </summary>
        private EntryXD _txCardNumber;

        /// <summary>
        /// Shows the card's current series. It is made insensitive, so only LoadSerie and CleanUp
        /// change it.
        /// </summary>
        private ComboBox _cbCardSerie;

        /// <summary>
        /// The target series. Its position is used directly as an index into
        /// GlobalListSeriesDiscount when OK is pressed.
        /// </summary>
        private ComboBox _cbNewCardSerie;

        /// <summary>
        /// Time of the most recent text insertion, compared by HandleElapsed to detect a pause in
        /// typing.
        /// </summary>
        DateTime ReleseTime;

        /// <summary>
        /// Ticks every 500 ms. Its Elapsed handler runs off the GTK thread, which is why
        /// HandleElapsed hands the widget work to Application.Invoke.
        /// </summary>
        System.Timers.Timer tmr = new System.Timers.Timer(500);
        /// <summary>
        /// True while the timer is stopped, so that only the first insertion after a pause starts
        /// it.
        /// </summary>
        bool timerOff = true;

        #endregion

        /// <summary>
        /// MyBuild must run first, because the focus call, the prefill and LoadSerie all use
        /// widgets it creates.
        /// </summary>
        public ChangeCardSerieUI(Gtk.Window parent) : base() {

            this.Decorated = false;
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            MyBuild();

            this._txCardNumber.GrabFocus();

            tmr.Elapsed += new System.Timers.ElapsedEventHandler(HandleElapsed);

            if (GlobalVars.GlobalBoardNumber> 0){
                _txCardNumber.Text = GlobalVars.GlobalBoardNumber.ToString();
                LoadSerie();
            }

        }


        /// <summary>
        /// Builds a three-row layout of title, column labels, and entry with two combos, plus a
        /// button row. Any exception is logged and leaves the dialog as far as it was built.
        /// </summary>
        private void MyBuild() {
            try {

                this.SetSizeRequest(ViewUtils.scale(500), ViewUtils.scaleHeight(250));
                
                Label labelTitle = new Label(Language.Translate(14292));
                SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);
                
                XDctrButtonWT buttonOk = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);
				buttonOk.HeightRequest = ViewUtils.scaleHeight(45);
                buttonOk.Clicked += OnOkclickedHandler;
                
                XDctrButtonWT buttonCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
				buttonCancel.HeightRequest = ViewUtils.scaleHeight(45);
                buttonCancel.Clicked += OnCancelclickedHandler;
                
                // The keyboard button opens a numeric keypad, writes the returned value into the
                // card entry and moves focus to the new-series combo.
                XDctrButtonWT buttonNumericCard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
				buttonNumericCard.HeightRequest = ViewUtils.scaleHeight(45);
                buttonNumericCard.Clicked += (sender) => { 
                    XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, Language.Translate(13028), false);
                    decimal cardNumber =(decimal)numericKeyboard.Run();
                    _txCardNumber.Text = cardNumber.ToString();
                    _cbNewCardSerie.GrabFocus();
                };
                
                Fixed backgroundFixed = new Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(backgroundFixed, ViewUtils.scale(500), ViewUtils.scaleHeight(250));

                VBox mainBox = new VBox();
                mainBox.BorderWidth = (uint)ViewUtils.scale(10);
                mainBox.SetSizeRequest(ViewUtils.scale(500), ViewUtils.scaleHeight(250));

                // Homogeneous HBoxes give the three column labels and the three input widgets
                // equal widths, so each label lines up with the control below it.
                HBox titleBox = new HBox(true, 6);
                titleBox.PackStart(labelTitle, true, true, 10);
                mainBox.PackStart(titleBox, false, false, 5);

                titleBox = new HBox(true, 6);
                Label lbLabel01 = new Label(Language.Translate(13028));
                SkinUtilsUI.Font.SetLabelFont(lbLabel01, false, SkinUtilsUI.Font.FontSize.H3);
                titleBox.PackStart(lbLabel01, true, true, 5);
                Label lbLabel02 = new Label(Language.Translate(14293));
                SkinUtilsUI.Font.SetLabelFont(lbLabel02, false, SkinUtilsUI.Font.FontSize.H3);
                titleBox.PackStart(lbLabel02, true, true, 5);
                Label lbLabel03 = new Label(Language.Translate(14294));
                SkinUtilsUI.Font.SetLabelFont(lbLabel03, false, SkinUtilsUI.Font.FontSize.H3);
                titleBox.PackStart(lbLabel03, true, true, 5);
                mainBox.PackStart(titleBox, false, false, 5);
                titleBox = new HBox(true, 6);
                
                _txCardNumber = new EntryXD();
				_txCardNumber.HasFrame = true;
				_txCardNumber.Format = EntryXD.FormatType.Integer;
				_txCardNumber.HeightRequest = ViewUtils.scaleHeight(40);
                _txCardNumber.CanFocus = true;
                _txCardNumber.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(16)));
                _txCardNumber.KeyReleaseEvent += OnInpupBoxKeyRelease;
                _txCardNumber.TextInserted += HandleTextInserted;

                // Each combo gets its own array from LoadCardSeries, and both are in
                // GlobalListSeriesDiscount order.
                _cbCardSerie = new ComboBox(LoadCardSeries());
                _cbCardSerie.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(16)));
                _cbCardSerie.HeightRequest = ViewUtils.scaleHeight(40);
                _cbCardSerie.Sensitive = false;
                _cbNewCardSerie = new ComboBox(LoadCardSeries());
                _cbNewCardSerie.HeightRequest = ViewUtils.scaleHeight(40);

                titleBox.PackStart(_txCardNumber, true, true, 5);
                titleBox.PackStart(_cbCardSerie, true, true, 5);
                titleBox.PackStart(_cbNewCardSerie, true, true, 5);
                mainBox.PackStart(titleBox, false, false, 5);
                HBox hboxBttn = new HBox();
                hboxBttn.PackEnd(buttonOk, false, false, 5);
                hboxBttn.PackEnd(buttonCancel, false, false, 5);
                // The keypad button packs to the left; OK sits at the right edge with Cancel to
                // its left.
                hboxBttn.PackStart(buttonNumericCard, false, false, 5);
                mainBox.PackEnd(hboxBttn, false, false, 5);

                backgroundFixed.Put(mainBox, 0, 0);

                this.VBox.Add(backgroundFixed);
                this.ShowAll();

                // Lets Return confirm and Escape cancel from anywhere in the dialog.
                this.KeyReleaseEvent += OnReleaseKeyHandler;
            }
            catch (Exception ex) { Log.Write(ex); }
        }

        /// <summary>
        /// Each insertion refreshes ReleseTime, and the timer is started only if it is stopped. For
        /// example, with digits arriving a few milliseconds apart, the first tick 500 ms later sees
        /// a gap under 0.1 s and keeps running. The next tick sees a longer gap and loads the
        /// series.
        /// </summary>
        protected void HandleTextInserted(object o, TextInsertedArgs args)
        {
            try
            {
                this.ReleseTime = DateTime.Now;
                if (timerOff)
                {
                    tmr.Start();
                    timerOff = false;
                }
            }
            catch (Exception ex) { Log.Write(ex); }
        }

        /// <summary>
        /// Fires on a timer thread. Once more than 0.1 s has passed since the last insertion, it
        /// stops the timer and queues LoadSerie on the GTK main thread. Resetting timerOff lets the
        /// next insertion start the timer again.
        /// </summary>
        protected void HandleElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            double total = DateTime.Now.Subtract(this.ReleseTime).TotalSeconds;
            if (total > 0.1)
            {
                tmr.Stop();
                Application.Invoke((a, b) =>
                {
                    LoadSerie();
                });
                timerOff = true;
            }
        }

        /// <summary>
        /// Runs only when series exist and the entry is not empty. A card with a positive
        /// CardSerieId selects that series by id in GlobalListSeriesDiscount. Otherwise it picks
        /// the first series from SeriesDiscountProvider.GetAll whose inclusive StartSerie to
        /// EndSerie range holds the number, so 150 matches a range of 100 to 199. FindIndex returns
        /// -1 when nothing matches, which leaves the combo with no selection.
        /// </summary>
        protected void LoadSerie()
        {
            try
            {
                if (GlobalVars.GlobalListSeriesDiscount != null && GlobalVars.GlobalListSeriesDiscount.Count > 0 && !string.IsNullOrEmpty(_txCardNumber.Text))
                {
                    var card = SaleZoneAreaObjectBO.GetInstance().DbSelect(_txCardNumber.GetInteger());
                    var sdp = new SeriesDiscountProvider();
                    int i = 0;
                    if (card != null && card.CardSerieId > 0)
                        i = GlobalVars.GlobalListSeriesDiscount.FindIndex(o => o.Id == card.CardSerieId);
                    else
                        i = sdp.GetAll().FindIndex(o => _txCardNumber.GetInteger() >= o.StartSerie && _txCardNumber.GetInteger() <= o.EndSerie);
                    _cbCardSerie.Active = i;
                }
            }
            catch (Exception ex) { Log.Write(ex); }
        }

        /// <summary>
        /// On Enter, Function.GetCardNumber converts the typed text. A result of -1 leaves the text
        /// as it was; any other result replaces it.
        /// </summary>
        protected void OnInpupBoxKeyRelease(object o, KeyReleaseEventArgs args)
		{
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                int cardNumber = Function.GetCardNumber(_txCardNumber.Text);
                if (cardNumber == -1)
                    return;
                else
                    _txCardNumber.Text = cardNumber.ToString();
            }
		}

        /// <summary>
        /// The sender is not used, so the Enter key handler calls this with null. An empty entry
        /// does nothing. An unknown card, or no new series selected, shows an exclamation message.
        /// Otherwise the card's CardSerieId is set and saved, an info message is shown and the form
        /// is cleared, leaving the dialog open for the next card.
        /// </summary>
        public void OnOkclickedHandler(XDctrButtonWT sender)
        {
            if (string.IsNullOrEmpty(_txCardNumber.Text))
                return;

            var cardBO = new SaleZoneAreaObjectBO();
            var card = cardBO.DbSelect(_txCardNumber.GetInteger());
            if (card != null)
            {
                if (_cbNewCardSerie.Active >= 0)
                {
                    // Valid only because _cbNewCardSerie was filled from this same list in the
                    // same order.
                    var serie = GlobalVars.GlobalListSeriesDiscount[ this._cbNewCardSerie.Active];
                    if (serie != null)
                    {
                        card.CardSerieId = serie.Id;
                        DataOperationsManager.Save(new SaleZoneAreaObjectProvider(), card, false);
                        MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(1105));
                        CleanUp();
                    }
                    else
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14296));
                }
                else
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14296));
                
            }
            else
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14295));
         }

         /// <summary>
         /// Respond lets a caller running the dialog receive Cancel before the window is destroyed.
         /// </summary>
         public void OnCancelclickedHandler(XDctrButtonWT sender) 
         {
            this.Respond(ResponseType.Cancel);
            this.Destroy();
         }

         /// <summary>
         /// Enter triggers OK only once a new series is selected, and Escape always cancels.
         /// </summary>
         protected void OnReleaseKeyHandler(object sender, KeyReleaseEventArgs args) {
             if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
             {
                 if (this._cbNewCardSerie.Active > -1)
                     OnOkclickedHandler(null);
             }
             if (args.Event.Key == Gdk.Key.Escape)
                 OnCancelclickedHandler(null);
        }

        /// <summary>
        /// Each entry is the series id, a space and the series name, so a series with id 4 is
        /// listed as "4 " followed by its name. On any exception the error is logged and an empty
        /// array is returned, so the combo is created with no items.
        /// </summary>
        protected string[] LoadCardSeries()
        {
            try
            {
                string[] seriesNames = new string[GlobalVars.GlobalListSeriesDiscount.Count];

                for (int i = 0; i < GlobalVars.GlobalListSeriesDiscount.Count; i++)
                {
                    seriesNames[i] = GlobalVars.GlobalListSeriesDiscount[i].Id.ToString() + " " + GlobalVars.GlobalListSeriesDiscount[i].Name;
                }

                return seriesNames;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new string[0];
            }

        }

        /// <summary>
        /// Clears the entry and both selections, ready for another card.
        /// </summary>
        protected void CleanUp(){
            this._txCardNumber.Text = string.Empty;
            this._cbCardSerie.Active = -1;
            this._cbNewCardSerie.Active = -1;
        }
	}
}
