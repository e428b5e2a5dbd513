namespace ZennoVex
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Timers;
    using DiscoCardVerification;
    using static DiscoCardVerification.Enums;
    using Gdk;
    using Gtk;
    using Mono.Unix;
    using Pango;
    using RalnoRa.Data;
    using RalnoRa.Entities;
    using static RalnoRa.Entities.InboxBE;
    using RalnoRa.Entities.TorleDor;
    using RalnoRa.Entities.TorleDor.DataTypes;
    using RalnoRa.Entities.TorleDor.Request;
    using RalnoRa.Service.TorleDor;
    using RalnoRa.Utils;
    using DalnoTo;
    using CairoHelper = Gdk.CairoHelper;
    using WindowType = Gtk.WindowType;
    using DocumentBodyBE = DiscoCardVerification.DocumentBodyBE;
    using SaleZoneAreaObjectBE = DiscoCardVerification.SaleZoneAreaObjectBE;
    using CloakRoomBE = DiscoCardVerification.CloakRoomBE;
    using Image = Gtk.Image;
    using Timer = System.Timers.Timer;

    public class CardVerificatorDG : GWindow
    {
        /// <summary>
        /// Supplies Preferences, Database and SeriesDiscount to nearly every method. It is assigned
        /// after MyBuild, so MyBuild must not read it.
        /// </summary>
        private CardVerificator_Controller _controller;
        private DataGridList<DocumentBodyBE> _dataGridList;
        /// <summary>
        /// A single worker counts down TimeoutPaymentShow and then blanks the display.
        /// ShowCardStatus starts it only when it is not busy, so a scan made during a countdown
        /// does not extend that countdown.
        /// </summary>
        private BackgroundWorker hideTotalsBackgroundWorker;

        /// <summary>
        /// Hosts the embedded video player window. It is null while video is disabled or not yet
        /// built. ScreenPause destroys it when a card is shown again.
        /// </summary>
        private Socket _socket;

        /// <summary>
        /// Native window id of _socket, passed to the player on its command line so the player
        /// draws inside this window.
        /// </summary>
        private int xid;

        private Fixed fxdGradientTotalsFooter;
        private Fixed fxdGradientTotals;
        private Label lblTotalLabel;
        private Label lblTotalBalance;
        private Label lblCardNumber;
        private Image imageCustomer;
        private Fixed fxdFooter;
        /// <summary>
        /// Fill colour of the status panel that HandleExposeEvent1 paints in the consultation
        /// layout. ShowCardStatus sets it to green (0,0xff,0) or red (0xff,0,0), and the clearing
        /// worker resets it to the background colour.
        /// </summary>
        private Cairo.Color _stateColor;
        private PreferencesWT preferencesWT;
        /// <summary>
        /// Null when ConfigProvider.Get fails. ShowReactivationButtonIfAllowed then reads its
        /// reactivation flag as false through the null-conditional.
        /// </summary>
        private XConfigMisc _configMisc;
        /// <summary>
        /// Card and series remembered for the reopen button. ReopenCardButtonButtonClicked ignores
        /// clicks while _currentCard is null, and every path that removes the button also clears
        /// _currentCard.
        /// </summary>
        private SaleZoneAreaObjectBE _currentCard;
        private SeriesDiscountBE _currentSerieDiscount;
        private readonly TorleDorDirectRequestService _torledorService = new TorleDorDirectRequestService();
        /// <summary>
        /// Starts true. ScreenPause builds the video socket on an idle period only while this is
        /// true and then clears it. Showing a card again, while a socket exists, sets it back so
        /// that the next idle period rebuilds the video.
        /// </summary>
        private bool videoPresented = true;
        private Label lbDescriptionlValue;
        private Label lblPriceValue;
        /// <summary>
        /// Set together by ShowCardStatus for a CLOSED card: _cardTotal keeps that card's last
        /// total, and the entry-price section uses it instead of the computed maximum. Both are
        /// meaningful only while _isBoardClosed is true, and that flag is reset at the start of
        /// each scan.
        /// </summary>
        private bool _isBoardClosed = false;
        private decimal _cardTotal = 0;
        private CommandReceiver _keyboardListener;
        /// <summary>
        /// The external player started when _socket is realized. ScreenPause kills and disposes it
        /// and sets it back to null.
        /// </summary>
        public Process VideoProcess;
        private EventBox evtMainLayer;
        private HBox hboxMain;
        private Fixed fxdHomeLogo;
        private VBox vbox3;
        private Fixed fxdTotalsHeader;
        private Fixed fxdTotals;
        private Fixed fxdTotalsFooter;
        private Fixed fxdMainRight;
        private EventBox _reopenCardButton;
        private Fixed fxddefaultLogo;
        private Image defaultLogoImage;
        private Label lblHour;
        private Label lblDate;
        private Label lblConsumptionValue;
        private EventBox borderBox;
        private Fixed fxdClienteImage;
        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a pool thread. That is why its handler goes
        /// through Application.Invoke before touching any widget.
        /// </summary>
        private Timer inactivityTimer;
        /// <summary>
        /// inactivityExpired becomes true only inside the inactivity handler. After that,
        /// ScreenPause stops taking its early "just reset the timer" return.
        /// </summary>
        private bool isAdRunning;
        private bool inactivityExpired;
        /// <summary>
        /// Cycles the advertisement pictures. Change(-1,-1) pauses it, and Change(0, delay) fires
        /// it at once and then every delay.
        /// </summary>
        private System.Threading.Timer adTimer;
        /// <summary>
        /// Created only when pictures are enabled and video is not. ScreenPause uses its null state
        /// to decide between building the advertisement area and reusing it.
        /// </summary>
        private Image imageArea;
        /// <summary>
        /// Fixed at construction from CheckCardVerification. It gates every verification-only
        /// widget; in the consultation layout those widgets are never created, so they stay null.
        /// </summary>
        private readonly bool _isCardVerification;
        /// <summary>
        /// Set when a minimum value applies to the card. AddComponents then hides
        /// lblConsumptionValue even when the other labels are shown.
        /// </summary>
        private bool _isMinimumCardTotal = false;
        private Fixed fixedTotalAndEntryWithPhoto;
        /// <summary>
        /// Assigned only on verification terminals; otherwise it stays null. String concatenation
        /// then appends nothing after the space, so "5.00 " is shown without a symbol.
        /// </summary>
        private readonly string currencySymbol;

        public CardVerificatorDG(CardVerificator_Controller verificatorController)
            : base(WindowType.Toplevel)
        {
            Visible = false;
            // MyBuild only uses static helpers and its own fields, so it can run before
            // _controller is assigned.
            MyBuild();
            _controller = verificatorController;
            // Created before UIInitialize, because both layouts Put this panel into fxdHomeLogo.
            preferencesWT = new PreferencesWT(_controller);
            // Must precede UIInitialize: UIBehavoir and the layout builders read
            // _isCardVerification to decide which handlers and labels exist.
            _isCardVerification = CheckCardVerification();
            UIInitialize();
            // ShowAll also reveals the embedded preferences panel, so it is hidden straight
            // afterwards and appears only through the config button.
            ShowAll();
            preferencesWT.Hide();

            if (_isCardVerification)
            {
                currencySymbol = GetCurrencySymbol();
            }

            // The preferences panel raises this event to restore the verification components; see
            // HandleCardVerificationRequested.
            preferencesWT.CardVerificationRequested += HandleCardVerificationRequested;

            // Loaded last. ShowCardStatus reaches these settings through GetCardTransactionState
            // whenever a card needs its remote state.
            LoadTorleDorSetttings();
        }

        private void MyBuild()
        {
            // Builds the static widget skeleton: an event box holding one horizontal box with the
            // home area, a vertical totals column and two more fixed areas. The constructor calls
            // it first.
            Stetic.Gui.Initialize (this);
            this.Name = "CardVerificatorDG";
            this.Title = Catalog.GetString ("ZennoVex");
            this.WindowPosition = global::Gtk.WindowPosition.CenterAlways;
            this.Decorated = false;
            this.evtMainLayer = new global::Gtk.EventBox ();
            this.evtMainLayer.Name = "evtMainLayer";
            this.hboxMain = new global::Gtk.HBox ();
            this.hboxMain.Name = "hboxMain";
            this.hboxMain.Spacing = 6;
            this.hboxMain.BorderWidth = ((uint)(3));
            this.fxdHomeLogo = new global::Gtk.Fixed ();
            this.fxdHomeLogo.Name = "fxdHomeLogo";
            this.fxdHomeLogo.HasWindow = false;
            this.hboxMain.Add (this.fxdHomeLogo);
            // Packing details for each child are set through the BoxChild returned by the
            // container indexer right after Add.
            global::Gtk.Box.BoxChild w1 = ((global::Gtk.Box.BoxChild)(this.hboxMain [this.fxdHomeLogo]));
            w1.Position = 0;
            this.vbox3 = new global::Gtk.VBox ();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            this.fxdTotalsHeader = new global::Gtk.Fixed ();
            this.fxdTotalsHeader.Name = "fxdTotalsHeader";
            this.fxdTotalsHeader.HasWindow = false;
            this.vbox3.Add (this.fxdTotalsHeader);
            global::Gtk.Box.BoxChild w2 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.fxdTotalsHeader]));
            w2.Position = 0;
            // The three totals sections keep their requested heights (no Expand or Fill), so the
            // layout code can size them exactly.
            w2.Expand = false;
            w2.Fill = false;
            this.fxdTotals = new global::Gtk.Fixed ();
            this.fxdTotals.Name = "fxdTotals";
            this.fxdTotals.HasWindow = false;
            this.vbox3.Add (this.fxdTotals);
            global::Gtk.Box.BoxChild w3 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.fxdTotals]));
            w3.Position = 1;
            w3.Expand = false;
            w3.Fill = false;
            this.fxdTotalsFooter = new global::Gtk.Fixed ();
            this.fxdTotalsFooter.Name = "fxdTotalsFooter";
            this.fxdTotalsFooter.HasWindow = false;
            this.vbox3.Add (this.fxdTotalsFooter);
            global::Gtk.Box.BoxChild w4 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.fxdTotalsFooter]));
            w4.Position = 2;
            w4.Expand = false;
            w4.Fill = false;
            this.hboxMain.Add (this.vbox3);
            global::Gtk.Box.BoxChild w5 = ((global::Gtk.Box.BoxChild)(this.hboxMain [this.vbox3]));
            w5.Position = 1;
            this.fxdMainRight = new global::Gtk.Fixed ();
            this.fxdMainRight.Name = "fxdMainRight";
            this.fxdMainRight.HasWindow = false;
            this.hboxMain.Add (this.fxdMainRight);
            global::Gtk.Box.BoxChild w6 = ((global::Gtk.Box.BoxChild)(this.hboxMain [this.fxdMainRight]));
            w6.Position = 2;
            // Container child hboxMain.Gtk.Box+BoxChild
            this.fxdClienteImage = new global::Gtk.Fixed ();
            this.fxdClienteImage.Name = "fxdClienteImage";
            this.fxdClienteImage.HasWindow = false;
            this.hboxMain.Add (this.fxdClienteImage);
            global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.hboxMain [this.fxdClienteImage]));
            w7.Position = 5;
            this.evtMainLayer.Add (this.hboxMain);
            this.Add (this.evtMainLayer);
            if ((this.Child != null)) {
                this.Child.ShowAll ();
            }
            // Default size only; UIInitialize later goes fullscreen, or the layout methods set the
            // real size.
            this.DefaultWidth = 399;
            this.DefaultHeight = 300;
            // Kept hidden until the constructor calls ShowAll after both layouts are built.
            this.Hide ();
            // Closing the window ends the whole application; see OnDeleteEvent.
            this.DeleteEvent += new global::Gtk.DeleteEventHandler (this.OnDeleteEvent);

            // The reopen button is built here but not attached. ShowReactivationButtonIfAllowed
            // puts it into fxdFooter, and the rest of the code treats "Parent != null" as "the
            // button is on screen".
            this._reopenCardButton = new EventBox();
            // The inner green box has a 7-pixel border, so the black background of the outer box
            // shows as a frame around the label.
            var eventBox = new EventBox
            {
                BorderWidth = 7
            };

            eventBox.ModifyBg(StateType.Normal, new Gdk.Color(0, 250, 0));

            var labelEventBox = new global::Gtk.Label("Reabrir Cartão");
            labelEventBox.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            // The font string holds only a scaled size, so the label keeps the default family at
            // size scaleHeight(18).
            labelEventBox.ModifyFont(Pango.FontDescription.FromString(ScaleUtil.scaleHeight(18).ToString()));

            eventBox.Add(labelEventBox);

            this._reopenCardButton.Add(eventBox);

            // ShowReactivationButtonIfAllowed centres the button using this 300-pixel width.
            this._reopenCardButton.WidthRequest = 300;
            this._reopenCardButton.HeightRequest = 70;
            this._reopenCardButton.ButtonReleaseEvent += ReopenCardButtonButtonClicked;
            this._reopenCardButton.ModifyBg(StateType.Normal, new Gdk.Color(0, 0, 0));

        }

        protected void OnDeleteEvent(object sender, DeleteEventArgs a)
        {
            // Quitting the GTK main loop ends the program. Setting RetVal to true marks the event
            // as handled, so GTK does not go on to its default destroy handling.
            Application.Quit ();
            a.RetVal = true;
        }


        /// <summary>
        /// Builds the consultation layout: a scaled 700x700 home area with advertisements on the
        /// left, a lines list in a rounded panel, and a footer with the state label and the
        /// balance. Every other terminal type gets GenerateUIForCardVerification.
        /// </summary>
        private void GenerateUIForCardConsultation()
        {
            // These two panels must exist before UIBehavoir attaches the expose handlers that draw
            // on them.
            fxdGradientTotalsFooter = new Fixed();
            fxdGradientTotals = new Fixed();

            UIBehavoir();

            // Also creates fxddefaultLogo, which is placed further down, so this call must come
            // first.
            LoadAndDisplayCompanyLogo();

            Decorated = false;
            SetResolutionWidth(ScaleUtil.ResolutionWidth);
            SetResolutionHeight(ScaleUtil.ResolutionHeight);

            evtMainLayer.ModifyBg(StateType.Normal, _controller.Preferences.WindowColor);

            int fxdHomeWidth = ScaleUtil.scale(700);
            int fxdHomeHeight = ScaleUtil.scaleHeight(700);

            fxdHomeLogo.WidthRequest = fxdHomeWidth;
            fxdHomeLogo.HeightRequest = fxdHomeHeight;
            // The field fxdHomeLogo itself is passed; AddAdvertisements places widgets through
            // this.fxdHomeLogo either way.
            AddAdvertisements(fxdHomeLogo, fxdHomeWidth, fxdHomeHeight);
            fxdTotals.WidthRequest = ScaleUtil.scale(350);
            fxdTotals.HeightRequest = ScaleUtil.scaleHeight(600);
            // Each column spec is "header,bound property,alignment,width": the translated header,
            // the DocumentBodyBE property shown, the text alignment, and a scaled pixel width.
            // Consultation binds QuantityString where the verification layout binds Quantity.
            _dataGridList = new DataGridList<DocumentBodyBE>(new List<DocumentBodyBE>(), new string[] { 
		Lang.Translate(14043) + ",ItemDescription,left," + ScaleUtil.scale(185), 
		Lang.Translate(10323) + ",QuantityString,right," + ScaleUtil.scale(30), 
		Lang.Translate(10760) + ",StringTotal,right," + ScaleUtil.scale(50)});

            _dataGridList.SetSelectedRowColor(new Gdk.Color(255, 255, 255), _controller.Preferences.BackgroundColor.ToGdkColor());
            _dataGridList.SetBackgroundColor(new Gdk.Color(255, 255, 255));
            _dataGridList.SetTextFont("Bold " + ScaleUtil.scaleHeight(13));
            _dataGridList.SetTextMargin(ScaleUtil.scaleHeight(40));
            // Headers are hidden, so the translated header texts never appear; only the column
            // widths and alignments matter.
            _dataGridList.TreeView.HeadersVisible = false;

            _dataGridList.WidthRequest = ScaleUtil.scale(300);
            _dataGridList.HeightRequest = ScaleUtil.scaleHeight(590);

            // The rounded background panel sits at the origin and the grid is offset by scale(10),
            // scaleHeight(5), so a margin of the panel's colour shows around the list.
            fxdTotals.Put(fxdGradientTotals, 0, 0);
            fxdTotals.Put(_dataGridList, ScaleUtil.scale(10), ScaleUtil.scaleHeight(5));

            fxdTotalsHeader.HeightRequest = ScaleUtil.scaleHeight(20);

            fxdFooter = new Fixed();
            lblTotalLabel = new Label("");
            lblTotalLabel.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(20).ToString()));
            lblTotalLabel.ModifyFg(StateType.Normal, _controller.Preferences.TextColor);

            new Fixed().WidthRequest = ScaleUtil.scale(85);

            lblTotalBalance = new Label("");
            lblTotalBalance.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(20).ToString()));
            lblTotalBalance.ModifyFg(StateType.Normal, _controller.Preferences.TextColor);

            fxdFooter.Put(lblTotalLabel, 0, 0);
            // Label and balance share one line; the balance starts scale(170) to the right of the
            // state text.
            fxdFooter.Put(lblTotalBalance, ScaleUtil.scale(170), 0);

            // The logo image sits at (300,200) inside fxddefaultLogo, so the negative offsets
            // place it at about (20,20) in the home area: -280+300 and -180+200.
            fxdHomeLogo.Put(fxddefaultLogo, -280, -180);

            Widget lblPowered = new Label("powered by");
            lblPowered.ModifyFont(Pango.FontDescription.FromString("8"));
            lblPowered.ModifyFg(StateType.Normal, _controller.Preferences.BackgroundColor.ToGdkColor());

            Label lblXD = new Label();
            lblXD.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(8).ToString()));
            // The demo text has a bracketed prefix in front of the same suffix, so it is placed
            // further left (x scale(175) instead of scale(295)).
            if (SolroMex.IsDemo)
            {
                lblXD.LabelProp = "[" + Lang.Translate(14470) + "] - Novix";

                fxdTotalsFooter.Put(lblXD, ScaleUtil.scale(175), ScaleUtil.scaleHeight(105));
            }
            else
            {
                lblXD.LabelProp = ("Novix");

                fxdTotalsFooter.Put(lblXD, ScaleUtil.scale(295), ScaleUtil.scaleHeight(105));
            }
            lblXD.ModifyFg(StateType.Normal, _controller.Preferences.BackgroundColor.ToGdkColor());

            Widget lblLine = new Label("_______________________________________________________");
            lblLine.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(10).ToString()));
            lblLine.ModifyFg(StateType.Normal, _controller.Preferences.BackgroundColor.ToGdkColor());

            // The footer's rounded panel is put first at the origin, and the footer content sits
            // inside it at (scale(25), scaleHeight(30)).
            fxdTotalsFooter.Put(fxdGradientTotalsFooter, 0, 0);
            fxdTotalsFooter.Put(fxdFooter, ScaleUtil.scale(25), ScaleUtil.scaleHeight(30));

            fxdMainRight.WidthRequest = ScaleUtil.scale(70);
            // The preferences panel lives in the home area, near the bottom left, and is shown or
            // hidden by HandleButtonPressEvent.
            fxdHomeLogo.Put(preferencesWT, ScaleUtil.scale(25), ScaleUtil.scaleHeight(580));
        }
        /// <summary>
        /// Builds the full-screen verification layout: logo at the top centre, a large total label
        /// and card number in a footer centred on screen, a clock, and the entry-price and
        /// consumption labels. Every terminal type other than CARD_CONSULTATION uses it.
        /// </summary>
        private void GenerateUIForCardVerification()
        {
            _configMisc = new XConfigMisc();
            // On a failed read _configMisc becomes null. Later reads use null-conditionals, so the
            // reactivation flag then counts as false.
            if (!new ConfigProvider().Get(_configMisc))
            {
                _configMisc = null;
            }

            // The three verification labels and the photo panel must exist before UIBehavoir
            // attaches an expose handler to fixedTotalAndEntryWithPhoto and before they are styled
            // below.
            fxdGradientTotalsFooter = new Fixed();
            fxdGradientTotals = new Fixed();
            fixedTotalAndEntryWithPhoto = new Fixed();
            lblPriceValue = new Label();
            lbDescriptionlValue = new Label();
            lblConsumptionValue = new Label();

            // Until a card is scanned, the state colour matches the window's background colour.
            _stateColor = this._controller.Preferences.BackgroundColor.ToCairoColor();

            UIBehavoir();

            LoadAndDisplayCompanyLogo();

            base.Decorated = false;
            SetResolutionWidth(ScaleUtil.ResolutionWidth);
            SetResolutionHeight(ScaleUtil.ResolutionHeight);

            evtMainLayer.ModifyBg(StateType.Normal, _controller.Preferences.WindowColor);

            // Here the home area covers the whole configured resolution instead of a scaled
            // 700x700.
            int fxdHomeWidth = ScaleUtil.ResolutionWidth;
            int fxdHomeHeight = ScaleUtil.ResolutionHeight;

            fxdHomeLogo.WidthRequest = fxdHomeWidth;
            fxdHomeLogo.HeightRequest = fxdHomeHeight;

            // The inactivity countdown starts only when both the inactivity delay and the picture
            // delay are positive and the terminal is CARD_VERIFICATION.
            if (_controller.Preferences.TimeoutInactivityDelay > 0 && _controller.Preferences.TimeoutPictureDelay > 0 && CheckCardVerification())
            {
                SetInactivityTimer(_controller.Preferences.TimeoutInactivityDelay);
            }

            try
            {
                // The logo is scale(300) wide and starts at half the width minus scale(150), so it
                // is centred. For example, at width 1280 with unscaled values it spans x 490 to
                // 790.
                fxdHomeLogo.Put(UIUtils.GenerateImage(_controller.Preferences.LogoURI, ScaleUtil.scale(300), ScaleUtil.scaleHeight(220)), fxdHomeWidth / 2 - ScaleUtil.scale(150), ScaleUtil.scaleHeight(20));
            }
            catch (Exception)
            {
                // A missing or unreadable logo shows a dialog with the URI put in place of
                // "|IMG|", and the build continues without the logo.
                UIUtils.ShowMessageDialog(this, Lang.Translate(14468).Replace("|IMG|", _controller.Preferences.LogoURI));
            }

            // The fixed 1000x120 banner at (10,600) is added only for terminal types that use this
            // layout without being CARD_VERIFICATION.
            if (!_isCardVerification)
            {
                try
                {
                    fxdHomeLogo.Put(UIUtils.GenerateImage(this._controller.Preferences.PubURI, 1000, 120), 10, 600);
                }
                catch (Exception)
                {
                    UIUtils.ShowMessageDialog(this, Lang.Translate(14469).Replace("|IMG|", _controller.Preferences.PubURI));
                }
            }

            fxdTotals.WidthRequest = ScaleUtil.scale(350);
            fxdTotals.HeightRequest = ScaleUtil.scaleHeight(600);
            _dataGridList = new DataGridList<DocumentBodyBE>(new List<DocumentBodyBE>(), new string[] { 
		Lang.Translate(14043) + ",ItemDescription,left," + ScaleUtil.scale(100), 
		Lang.Translate(10323) + ",Quantity,right," + ScaleUtil.scale(50), 
		Lang.Translate(10760) + ",StringTotal,right," + ScaleUtil.scale(50)});

            _dataGridList.SetSelectedRowColor(_controller.Preferences.BackgroundColor.ToGdkColor(), _controller.Preferences.TextColor);
            _dataGridList.SetBackgroundColor(new Gdk.Color(255, 255, 255));
            _dataGridList.SetTextFont("Bold " + ScaleUtil.scaleHeight(16));
            _dataGridList.SetTextMargin(ScaleUtil.scaleHeight(40));
            _dataGridList.TreeView.HeadersVisible = false;

            _dataGridList.WidthRequest = ScaleUtil.scale(300);
            _dataGridList.HeightRequest = ScaleUtil.scaleHeight(590);

            fxdTotalsHeader.HeightRequest = ScaleUtil.scaleHeight(20);

            fxdFooter = new Fixed();
            lblTotalLabel = new Label("");

            // X11 gets a slightly smaller total font (71 against 75), and the balance position
            // further down differs by platform in the same way.
            if (Platform.IsX11)
            {
                lblTotalLabel.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(71)));
            }
            else
            {
                lblTotalLabel.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(75)));
            }
            lblTotalLabel.ModifyFg(StateType.Normal, _controller.Preferences.TextColor);
            lblTotalLabel.WidthRequest = ScaleUtil.scale(500);
            lblTotalLabel.HeightRequest = ScaleUtil.scaleHeight(100);
            // Right- and bottom-aligned within its 500x100 request, so the amount grows to the
            // left from a fixed right edge.
            lblTotalLabel.SetAlignment(1.0f, 1.0f);

            // lblHour, lblDate and lblCardNumber are created in UIInitialize before this method
            // runs; styling them here depends on that order.
            lblHour.ModifyFg(StateType.Normal, _controller.Preferences.TextColor.ToGdkColor());
            lblHour.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(40)));
            lblDate.ModifyFg(StateType.Normal, _controller.Preferences.TextColor.ToGdkColor());
            lblDate.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(18)));

            new Fixed().WidthRequest = ScaleUtil.scale(85);

            lblTotalBalance = new Label("");
            lblTotalBalance.ModifyFg(StateType.Normal, _controller.Preferences.TextColor);
            lblCardNumber.ModifyFg(StateType.Normal, _controller.Preferences.BackgroundColor.ToGdkColor());
            lbDescriptionlValue.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(20)));
            lbDescriptionlValue.ModifyFg(StateType.Normal, _controller.Preferences.TextColor.ToGdkColor());
            lblPriceValue.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(20)));
            lblPriceValue.ModifyFg(StateType.Normal, _controller.Preferences.TextColor.ToGdkColor());
            lblConsumptionValue.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(20)));
            lblConsumptionValue.ModifyFg(StateType.Normal, _controller.Preferences.TextColor.ToGdkColor());
            // A positive CardNumberFontSize preference overrides the default card number size of
            // 18 (both are scaled).
            if (this._controller.Preferences.CardNumberFontSize > 0)
            {
                lblCardNumber.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(_controller.Preferences.CardNumberFontSize)));
            }
            else
            {
                lblCardNumber.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(18)));
            }

            // Positions from here on are relative to fxdFooter. Negative x values, as for the
            // clock labels, put a widget to the left of the footer's origin.
            fxdFooter.Put(lblTotalLabel, 100, 0);
            if (Platform.IsX11)
            {
                lblTotalBalance.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(20)));

                fxdFooter.Put(lblTotalBalance, ScaleUtil.scale(500), ScaleUtil.scaleHeight(196));
            }
            else
            {
                lblTotalBalance.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(22)));

                fxdFooter.Put(lblTotalBalance, ScaleUtil.scale(498), ScaleUtil.scaleHeight(196));
            }
            fxdFooter.Put(this.lblCardNumber, ScaleUtil.scale(40), ScaleUtil.scaleHeight(150));
            fxdFooter.Put(this.lblHour, ScaleUtil.scale(-140), ScaleUtil.scaleHeight(300));
            fxdFooter.Put(this.lblDate, ScaleUtil.scale(-140), ScaleUtil.scaleHeight(400));
            // The logo image sits at (300,200) inside fxddefaultLogo, so it ends at (-200,-280)
            // from the footer. With a footer at (340,320) that is (140,40) on screen.
            fxdFooter.Put(this.fxddefaultLogo, -500, -480);
            fxdFooter.Put(this.lblConsumptionValue, 130, 280);
            fxdFooter.Put(this.lbDescriptionlValue, 250, 210);
            fxdFooter.Put(this.lblPriceValue, ScaleUtil.scale(325), 330);

            Widget lblPowered = new Label("powered by");
            lblPowered.ModifyFont(Pango.FontDescription.FromString("8"));
            lblPowered.ModifyFg(StateType.Normal, _controller.Preferences.BackgroundColor.ToGdkColor());

            Label lblXD = new Label();
            lblXD.ModifyFont(Pango.FontDescription.FromString("Bold " + ScaleUtil.scaleHeight(8).ToString()));
            lblXD.ModifyFg(StateType.Normal, _controller.Preferences.BackgroundColor.ToGdkColor());

            if (SolroMex.IsDemo)
            {
                lblXD.LabelProp = "[" + Lang.Translate(14470) + "] - Novix";

                fxdHomeLogo.Put(lblXD, ScaleUtil.scale(870), ScaleUtil.scaleHeight(744));
            }
            else
            {
                lblXD.LabelProp = ("Novix");

                fxdHomeLogo.Put(lblXD, ScaleUtil.scale(994), ScaleUtil.scaleHeight(744));
            }

            // The footer panel and the photo panel share the origin (W/2 - scale(300), H/2 -
            // scaleHeight(140)), and the footer content sits scaleHeight(60) lower. For example,
            // at 1280x800 with unscaled values the panels are at (340,260) and fxdFooter is at
            // (340,320).
            this.fxdHomeLogo.Put(this.fxdGradientTotalsFooter, fxdHomeWidth / 2 - ScaleUtil.scale(300), fxdHomeHeight / 2 - ScaleUtil.scaleHeight(140));
            this.fxdHomeLogo.Put(this.fixedTotalAndEntryWithPhoto, fxdHomeWidth / 2 - ScaleUtil.scale(300), fxdHomeHeight / 2 - ScaleUtil.scaleHeight(140));
            var xpos = (fxdHomeWidth / 2) - ScaleUtil.scale(300);
            var ypos = (fxdHomeHeight / 2) - ScaleUtil.scaleHeight(80);
            fxdHomeLogo.Put(fxdFooter, xpos, ypos);
            fxdMainRight.WidthRequest = ScaleUtil.scale(70);
            fxdHomeLogo.Put(preferencesWT, ScaleUtil.scale(25), ScaleUtil.scaleHeight(580));
        }

        void UIInitialize()
        {
            // Goes fullscreen only when the configured resolution equals the screen size exactly;
            // otherwise the window stays centred at the size set by the layout.
            if (ScaleUtil.ResolutionWidth == Screen.Default.Width && ScaleUtil.ResolutionHeight == Screen.Default.Height)
            {
                Fullscreen();
            }

            SetPosition(WindowPosition.CenterAlways);
            // Markup is enabled because ShowCardStatus writes the customer name wrapped in
            // "<small>" after the card number.
            lblCardNumber = new Label("0000")
            {
                UseMarkup = true
            };
            lblHour = new Label();
            lblDate = new Label();

            // Only CARD_CONSULTATION gets the consultation layout; any other terminal type gets
            // the verification layout.
            if (_controller.Preferences.TerminalType == TerminalType.CARD_CONSULTATION)
            {
                GenerateUIForCardConsultation();
            }
            else
            {
                GenerateUIForCardVerification();
            }

            // An invisible event box, 0 wide and scaleHeight(100) high, around the config icon at
            // the bottom left. A press on it toggles the preferences panel.
            EventBox changeConfig = new EventBox();
            changeConfig.WidthRequest = 0;
            changeConfig.HeightRequest = ScaleUtil.scaleHeight(100);
            changeConfig.VisibleWindow = false;
            changeConfig.ButtonPressEvent += HandleButtonPressEvent;
            changeConfig.Add(UIUtils.GenerateImage(Pixbuf.LoadFromResource("DiscoCardVerification.resources.config_btn.png"), 21, 21));

            fxdHomeLogo.Put(changeConfig, 0, ScaleUtil.scaleHeight(700));
            // Runs after each card display when TimeoutPaymentShow is positive: the DoWork handler
            // sleeps on a worker thread, then clears the display on the GTK thread.
            hideTotalsBackgroundWorker = new BackgroundWorker();
            hideTotalsBackgroundWorker.DoWork += (sender, e) =>
            {
                // TimeoutPaymentShow is in seconds; 5 gives a 5000 ms sleep before clearing.
                Thread.Sleep(_controller.Preferences.TimeoutPaymentShow * 1000);
                // Widgets may only be changed on the GTK main thread, so the clearing is queued
                // through Application.Invoke.
                Application.Invoke(delegate
                {
                    // The window is insensitive while it is cleared, so no input reaches
                    // half-cleared widgets.
                    Sensitive = false;
                    lblTotalBalance.Text = "";
                    lblTotalLabel.Text = "";
                    lblCardNumber.Text = "";

                    // These labels exist only in the verification layout; in consultation mode
                    // they are null and are skipped.
                    if (_isCardVerification)
                    {
                        try
                        {
                            this.lblConsumptionValue.Text = string.Empty;
                            this.lblPriceValue.Text = string.Empty;
                            this.lbDescriptionlValue.Text = string.Empty;
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex.Message);
                        }
                    }

                    try
                    {
                        // Removal from fxdFooter throws when the image is not a child there; the
                        // empty catch lets the clearing go on.
                        if (this.imageCustomer != null)
                        {
                            this.fxdFooter.Remove(this.imageCustomer);
                            this.imageCustomer.Destroy();
                        }
                    }
                    catch
                    {

                    }

                    // An empty list empties the grid. Hiding and then showing the footer panel
                    // forces it to be exposed again, so the rounded panels are repainted.
                    _dataGridList.ModifyList(new List<DocumentBodyBE>());
                    fxdGradientTotalsFooter.HideAll();
                    fxdGradientTotalsFooter.ShowAll();
                    Sensitive = true;

                    // Only the consultation layout paints _stateColor, so only there is it reset
                    // to the neutral background colour.
                    if (_controller.Preferences.TerminalType == TerminalType.CARD_CONSULTATION)
                    {
                        _stateColor = _controller.Preferences.BackgroundColor.ToCairoColor();
                    }

                    // A reopen button still on screen is removed, and its card is forgotten, so a
                    // late click has no effect.
                    if (this._reopenCardButton.Parent != null)
                    {
                        this._currentCard = null;
                        this.fxdFooter.Remove(this._reopenCardButton);
                        this.fxdFooter.ShowAll();
                    }
                });
            };

            // Updates the clock every 60 seconds, not on minute boundaries, so the shown time can
            // lag by up to a minute. Returning true keeps the GLib timeout running.
            GLib.Timeout.Add(60000, delegate
            {
                lblHour.Text = DateTime.Now.ToString("HH:mm");
                lblDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
                return true;
            });

        }

        /// <summary>
        /// Displays everything known about one card. The lock check comes first, then a branch on
        /// whether a card record exists and on its status. Totals are computed next, and then a
        /// common tail handles the clearing timer, a possible auto-close re-display, the
        /// advertisements pause and the entry-price labels. Database writes (activate, close,
        /// remove, copy to history) happen as part of the display.
        /// </summary>
        public void ShowCardStatus(int cardNumber)
        {
            // Any exception is logged by the outer catch. Labels updated before the failure stay
            // as they are.
            try
            {
                List<DocumentBodyBE> documentBodyList = new List<DocumentBodyBE>();
                LockedCardsBE lockedCardBE;
                SaleZoneAreaObjectBE cardObject;
                SeriesDiscountBE serieDiscountBE = null;
                CustomerBE customerBE = null;
                decimal minimumValue = 0.0M;
                bool doAutoClose = false;
                decimal consumedTotal = 0.0M;

                // Per-scan flags are reset so that a closed or minimum-total state from the
                // previous card does not carry over.
                this._isMinimumCardTotal = false;
                this._isBoardClosed = false;

                // A failed lock lookup counts as "not locked", and the scan goes on.
                try
                {
                    var controller = new LockedCardController(this._controller.Preferences, _controller.Database);
                    lockedCardBE = controller.VerifyCardIsLocked(cardNumber.ToString());
                }
                catch (Exception)
                {
                    lockedCardBE = null;
                }

                // The previous photo, the verification labels and any reopen button are cleared
                // before the new result is written.
                this.clearfxdClienteImag(true);
                this.HideReopenCardButton();

                // A null result means the card has no record; that case is handled first below,
                // differently for each terminal type.
                cardObject = new XCardController(this._controller.Database).RetrieveXBar(cardNumber);
                this.lblCardNumber.Text = cardNumber.ToString();

                // A locked card shows only the red warning. The common tail below still runs, so
                // the clearing timer and the component visibility apply to it as well.
                if (lockedCardBE != null)
                {
                    this.SetWarningMessageForCard(Lang.Translate(14471));
                    this.lblTotalBalance.Text = "";
                }
                else
                {
                    // The matching series is the last entry whose inclusive range holds the card.
                    // For example, card 150 with ranges 100-199 and then 150-160 picks 150-160.
                    serieDiscountBE = this._controller.SeriesDiscount.Where(o => o.StartSerie <= cardNumber && o.EndSerie >= cardNumber).LastOrDefault();
                    if (cardObject == null)
                    {
                        // Only consultation terminals handle a card without a record; other
                        // terminals show the warning for an unknown card.
                        if (this._controller.Preferences.TerminalType == TerminalType.CARD_CONSULTATION)
                        {
                            if (serieDiscountBE != null)
                            {
                                if (serieDiscountBE.SerieType == SeriesDiscountType.PERSONNAL_CARD)
                                {
                                    customerBE = new CustomerController(this._controller.Database).SelectCustomer(cardNumber, false);
                                    if (customerBE == null && serieDiscountBE.SerieType == SeriesDiscountType.PERSONNAL_CARD)
                                    {
                                        this.lblTotalLabel.Text = Lang.Translate(14475);
                                        this._stateColor = new Gdk.Color(0xff, 0, 0).ToCairoColor();
                                    }
                                }
                                else
                                {
                                    customerBE = null;
                                }

                                // With a photo the total label shifts right (Xalign 0.8) and the
                                // photo is placed at y (scaleHeight(705) - scaleHeight(140)) / 2.
                                // With unscaled values that is 565 / 2 = 282 after integer
                                // division.
                                if (customerBE != null)
                                {
                                    imageCustomer = this.GetCustomerImage(customerBE);
                                    if (imageCustomer != null && _controller.Preferences.ShowCustomerPhotoEnabled)
                                    {
                                        imageCustomer.ShowAll();
                                        lblTotalLabel.Xalign = 0.8f;
                                        fxdFooter.Put(imageCustomer, ScaleUtil.scale(630), (ScaleUtil.scaleHeight(705) - ScaleUtil.scaleHeight(140)) / 2);
                                    }
                                    else
                                    {
                                        lblTotalLabel.Xalign = 0.5f;
                                    }
                                }
                                else
                                {
                                    lblTotalLabel.Xalign = 0.5f;
                                }

                                // The state text is chosen in this order: an
                                // initialized-cards-only series gives green 14472, a zero minimum
                                // consumption gives green 14473, and anything else gives the
                                // remote transaction text in red.
                                if (serieDiscountBE.InitializedCardsOnly)
                                {
                                    this.lblTotalLabel.Text = Lang.Translate(14472);
                                    this._stateColor = new Gdk.Color(0, 0xff, 0).ToCairoColor();
                                }
                                else if (serieDiscountBE.MinConsumption == decimal.Zero)
                                {
                                    this.lblTotalLabel.Text = Lang.Translate(14473);
                                    this._stateColor = new Gdk.Color(0, 0xff, 0).ToCairoColor();
                                }
                                else
                                {
                                    var text = GetCardTransactionState(cardObject);
                                    this.lblTotalLabel.Text = Lang.Translate(text);
                                    this._stateColor = new Gdk.Color(0xff, 0, 0).ToCairoColor();
                                }

                                // A result of -1 means activation failed: both texts are blanked
                                // and the state is red. Any other result shows the card's minimum
                                // consumption with two decimals, so 12.5 becomes "12.50".
                                if (new XCardController(this._controller.Database).ActivateXBarCard(cardNumber, serieDiscountBE) != -1)
                                {
                                    minimumValue = this._controller.RetrieveMinimumConsumptionForCard(cardNumber);
                                    this.lblTotalBalance.Text = minimumValue.ToString("0.00");

                                    // Set customer name and balance
                                    if (customerBE != null && _controller.Preferences.ShowCustomerNameEnabled)
                                    {
                                        lblCardNumber.Markup = cardNumber.ToString() + "<small> - " + customerBE.Name + "</small>";
                                        if (_controller.Preferences.ShowCustomerBalanceEnabled)
                                        {
                                            this.lblTotalBalance.Text = customerBE.Balance.ToString("0.00");
                                        }
                                        else
                                        {
                                            this.lblTotalBalance.Text = "";
                                        }
                                    }
                                    else
                                    {
                                        lblCardNumber.Text = cardNumber.ToString();
                                    }
                                }
                                else
                                {
                                    this.lblTotalLabel.Text = "";
                                    this.lblTotalBalance.Text = "";
                                    this._stateColor = new Gdk.Color(0xff, 0, 0).ToCairoColor();
                                }
                            }
                            else
                            {
                                SetWarningMessageForCard(Lang.Translate(14476));
                            }
                        }
                        else
                        {
                            SetWarningMessageForCard(Lang.Translate(14477));
                            this.lblTotalBalance.Text = "";
                            clearfxdClienteImag(true);
                        }
                    }
                    else
                    {
                        // The minimum for the card is fetched for every status that has a record;
                        // the totals section compares it with the consumed amount.
                        decimal minimumTotal = 0.0M;
                        minimumValue = this._controller.RetrieveMinimumConsumptionForCard(cardNumber);
                        // ACTIVE, INACTIVE and UPDATING are all handled as an open card.
                        if ((cardObject.Status == BoardStatus.ACTIVE) || (cardObject.Status == BoardStatus.INACTIVE) || (cardObject.Status == BoardStatus.UPDATING))
                        {
                            if (_controller.Preferences.TerminalType == TerminalType.CARD_CONSULTATION)
                            {
                                // Consultation terminals list the open lines. Lines with item key
                                // "9017" have quantity and total negated in place, so they
                                // subtract in the sum below; a 5.00 line counts as -5.00.
                                documentBodyList = _controller.RetrieveNonClosedDocumentBodyListForCard(cardNumber);
                                if (documentBodyList != null)
                                {
                                    documentBodyList = documentBodyList.Select(o =>
                                    {
                                        if (o.ItemKeyId == "9017")
                                        {
                                            o.Quantity *= -1;
                                            o.Total *= -1;
                                        }
                                        return o;
                                    }).ToList();
                                }
                            }
                            // Prepaid series: a personal card needs a customer. A card found in
                            // the cloak room list is only marked green, and any other card is
                            // settled (temporary documents copied to history, and the card closed
                            // when the series opens tables once).
                            if (serieDiscountBE != null && serieDiscountBE.PrepaidCards)
                            {
                                if (serieDiscountBE.SerieType == SeriesDiscountType.PERSONNAL_CARD)
                                {
                                    customerBE = new CustomerController(this._controller.Database).SelectCustomer(cardNumber, false);
                                }

                                if (customerBE == null && serieDiscountBE.SerieType == SeriesDiscountType.PERSONNAL_CARD)
                                {
                                    lblTotalLabel.Text = Lang.Translate(14475);
                                    _stateColor = new Gdk.Color(0xff, 0, 0).ToCairoColor();
                                }
                                else
                                {
                                    var isPrepaidCard = false;

                                    // Retrieve CloakRoom List
                                    CloakRoomController cloackController = new CloakRoomController(_controller.Database);
                                    List<CloakRoomBE> cloackBeList = cloackController.GetCloakRoomList();

                                    // Cloak room entries are matched on the card record's Id, not
                                    // on the scanned number.
                                    if (cloackBeList != null && cloackBeList.Count > 0 && cloackBeList.Where(o => o.CardNumber == cardObject.Id).Any())
                                    {
                                        lblTotalLabel.Text = Lang.Translate(14087);
                                        _stateColor = new Gdk.Color(0, 0xff, 0).ToCairoColor();
                                        isPrepaidCard = true;
                                    }

                                    if (!isPrepaidCard)
                                    {
                                        // Copy Temporary Documents to History
                                        if (_controller.CardHasTemporaryDocuments(cardNumber) > 0.0M)
                                        {
                                            _controller.CopyTemporaryDocumentsToHistory(cardNumber);
                                        }

                                        if(serieDiscountBE != null && serieDiscountBE.OpenTablesOnce)
                                        {
                                            // Close Card Status Here
                                            new XCardController(this._controller.Database).CloseCard(cardNumber);
                                        }

                                        if (customerBE != null)
                                        {
                                            lblCardNumber.LabelProp = "";
                                            lblCardNumber.Markup = cardNumber.ToString() + "<small> - " + customerBE.Name + "</small>";
                                            imageCustomer = this.GetCustomerImage(customerBE);

                                            if (imageCustomer != null && _controller.Preferences.ShowCustomerPhotoEnabled)
                                            {
                                                imageCustomer.ShowAll();
                                                lblTotalLabel.Xalign = 0.8f;
                                                fxdFooter.Put(imageCustomer, ScaleUtil.scale(630), (ScaleUtil.scaleHeight(705) - ScaleUtil.scaleHeight(140)) / 2);
                                            }
                                            else
                                            {
                                                lblTotalLabel.Xalign = 0.5f;
                                            }
                                        }
                                        else
                                        {
                                            lblTotalLabel.Xalign = 0.5f;
                                        }

                                        _stateColor = new Gdk.Color(0, 0xff, 0).ToCairoColor();
                                        lblTotalLabel.Text = Lang.Translate(14478);

                                        if (customerBE != null && _controller.Preferences.ShowCustomerNameEnabled)
                                        {
                                            lblCardNumber.Markup = cardNumber.ToString() + "<small> - " + customerBE.Name + "</small>";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Non-prepaid cards: the customer lookup result decides the name,
                                // photo and label alignment. The state is then either auto-close
                                // or red with the remote transaction text.
                                customerBE = new CustomerController(this._controller.Database).SelectCustomer(cardNumber, true);

                                if (customerBE != null)
                                {
                                    lblCardNumber.LabelProp = "";
                                    lblCardNumber.Markup = cardNumber.ToString() + "<small> - " + customerBE.Name + "</small>";
                                    imageCustomer = this.GetCustomerImage(customerBE);
                                    if (imageCustomer != null && _controller.Preferences.ShowCustomerPhotoEnabled)
                                    {
                                        imageCustomer.ShowAll();
                                        lblTotalLabel.Xalign = 0.8f;
                                        fxdFooter.Put(imageCustomer, ScaleUtil.scale(630), (ScaleUtil.scaleHeight(705) - ScaleUtil.scaleHeight(140)) / 2);
                                    }
                                    else
                                    {
                                        lblTotalLabel.Xalign = 0.5f;
                                    }
                                }
                                else
                                {
                                    this.lblTotalLabel.Xalign = 0.5f;
                                }

                                // Auto-close needs all of these: status UPDATING, zero card total,
                                // zero minimum, a matching series with zero entry price,
                                // TerminalCloseCardsToZero enabled, and a CARD_VERIFICATION
                                // terminal. The status change itself happens after the display;
                                // see the doAutoClose check further down.
                                if (cardObject.Status == BoardStatus.UPDATING && cardObject.Total == decimal.Zero && minimumValue == decimal.Zero && serieDiscountBE != null && serieDiscountBE.EntryPrice == decimal.Zero && this._controller.Preferences.TerminalCloseCardsToZero && CheckCardVerification())
                                {
                                    doAutoClose = true;

                                    if (imageCustomer != null)
                                    {
                                        this.clearfxdClienteImag();
                                    }
                                }
                                else
                                {
                                    var text = GetCardTransactionState(cardObject);

                                    this._stateColor = new Gdk.Color(255, 0, 0).ToCairoColor();
                                    this.lblTotalLabel.Text = Lang.Translate(text);
                                }
                            }
                        }
                        else if (cardObject.Status == BoardStatus.CLOSED)
                        {
                            customerBE = new CustomerController(this._controller.Database).SelectCustomer(cardNumber, false);
                            if (customerBE != null)
                            {
                                lblCardNumber.LabelProp = "";
                                lblCardNumber.Markup = cardNumber.ToString() + "<small> - " + customerBE.Name + "</small>";
                                imageCustomer = this.GetCustomerImage(customerBE);
                                if (imageCustomer != null && _controller.Preferences.ShowCustomerPhotoEnabled)
                                {
                                    imageCustomer.ShowAll();
                                    lblTotalLabel.Xalign = 0.8f;
                                    fxdFooter.Put(imageCustomer, ScaleUtil.scale(630), (ScaleUtil.scaleHeight(705) - ScaleUtil.scaleHeight(140)) / 2);
                                }
                                else
                                {
                                    lblTotalLabel.Xalign = 0.5f;
                                }
                            }
                            else
                            {
                                lblTotalLabel.Xalign = 0.5f;
                            }
                            this.lblTotalLabel.Text = Lang.Translate(14478);

                            // Retrieve CloakRoom List
                            CloakRoomController cloackController = new CloakRoomController(_controller.Database);
                            List<CloakRoomBE> cloackBeList = cloackController.GetCloakRoomList();

                            if (cloackBeList != null && cloackBeList.Count > 0 && cloackBeList.Where(o => o.CardNumber == cardObject.Id).Any())
                            {
                                lblTotalLabel.Text = Lang.Translate(14087);
                            }

                            this._stateColor = new Gdk.Color(0, 0xff, 0).ToCairoColor();
                            documentBodyList = _controller.RetrieveClosedDocumentBodyListForCard(cardNumber);
                            // A missing series counts as "not open tables once", so the paid card
                            // is removed in that case too.
                            if (!(serieDiscountBE?.OpenTablesOnce ?? false))
                            {
                                new XCardController(this._controller.Database).RemovePayedCard(cardNumber, -1);
                            }

                            ShowReactivationButtonIfAllowed(cardNumber, cardObject);
                        }
                        else if (cardObject.Status == BoardStatus.UNRECOGNIZED)
                        {
                            if (serieDiscountBE != null && serieDiscountBE.PrepaidCards)
                            {
                                customerBE = new CustomerController(this._controller.Database).SelectCustomer(cardNumber, false);

                                if (customerBE == null)
                                {
                                    lblTotalLabel.Text = Lang.Translate(14475);
                                    _stateColor = new Gdk.Color(0xff, 0, 0).ToCairoColor();
                                }
                            }
                            if (customerBE != null)
                            {
                                lblCardNumber.LabelProp = "";
                                lblCardNumber.Markup = cardNumber.ToString() + "<small> - " + customerBE.Name + "</small>";
                                imageCustomer = this.GetCustomerImage(customerBE);

                                if (imageCustomer != null && _controller.Preferences.ShowCustomerPhotoEnabled)
                                {
                                    imageCustomer.ShowAll();
                                    lblTotalLabel.Xalign = 0.8f;
                                    fxdFooter.Put(imageCustomer, ScaleUtil.scale(630), (ScaleUtil.scaleHeight(705) - ScaleUtil.scaleHeight(140)) / 2);
                                }
                                else
                                {
                                    lblTotalLabel.Xalign = 0.5f;
                                }
                            }
                            else
                            {
                                this.lblTotalLabel.Xalign = 0.5f;
                            }

                            if (serieDiscountBE != null && serieDiscountBE.InitializedCardsOnly)
                            {
                                this.lblTotalLabel.Text = Lang.Translate(14472);
                                this._stateColor = new Gdk.Color(0, 0xff, 0).ToCairoColor();
                            }
                            else if (serieDiscountBE != null && serieDiscountBE.MinConsumption == decimal.Zero)
                            {
                                this.lblTotalLabel.Text = Lang.Translate(14473);
                                this._stateColor = new Gdk.Color(0, 0xff, 0).ToCairoColor();
                            }
                            else
                            {
                                var text = GetCardTransactionState(cardObject);

                                this.lblTotalLabel.Text = Lang.Translate(text);
                                this._stateColor = new Gdk.Color(0xff, 0, 0).ToCairoColor();
                            }

                            new XCardController(_controller.Database).ActivateCurrentCardStatus(cardNumber);
                        }

                        // Consultation: the total is the sum of the lines. When the minimum is
                        // higher, a row tagged "M0$" carrying the difference is appended. For
                        // example, lines summing to 8.00 with a minimum of 20.00 add a 12.00 row,
                        // and the total becomes 20.00.
                        if (this._controller.Preferences.TerminalType == TerminalType.CARD_CONSULTATION)
                        {
                            minimumTotal = 0.0M;
                            for (int j = 0; j < documentBodyList.Count; j++)
                            {
                                minimumTotal += documentBodyList[j].Total;
                            }
                            consumedTotal = minimumTotal;
                            if (minimumValue > minimumTotal)
                            {
                                DocumentBodyBE item = new DocumentBodyBE
                                {
                                    ItemDescription = "M0$",
                                    Total = minimumValue - minimumTotal,
                                    Quantity = 1M
                                };
                                minimumTotal = minimumValue;
                                documentBodyList.Add(item);
                            }
                        }
                        else
                        {
                            // Verification: with no lines the card record's Total is used, and
                            // only then is consumedTotal set. With lines it is their sum. A closed
                            // card overrides both with its last recorded total, and the minimum
                            // acts as a floor; for example, a total of 8 with a minimum of 20
                            // shows 20.
                            minimumTotal = 0.0M;
                            if (documentBodyList == null || documentBodyList.Count == 0)
                            {
                                minimumTotal = cardObject.Total;
                                consumedTotal = minimumTotal;
                            }
                            else
                            {
                                for (int j = 0; j < documentBodyList.Count; j++)
                                {
                                    minimumTotal += documentBodyList[j].Total;
                                }
                            }

                            if (cardObject.Status == BoardStatus.CLOSED)
                            {
                                minimumTotal = _controller.RetrieveLastTotalForClosedCard(cardNumber);
                                _isBoardClosed = true;
                                _cardTotal = minimumTotal;
                            }
                            if (minimumValue > minimumTotal)
                            {
                                minimumTotal = minimumValue;
                            }
                        }

                        // With a customer, the balance label shows the customer's balance or
                        // nothing, and the card total goes unshown. Without one it shows the
                        // computed total, and UpdateFooterForCardTotal (verification only)
                        // re-renders it with the currency.
                        if (customerBE != null)
                        {
                            if (_controller.Preferences.ShowCustomerBalanceEnabled)
                            {
                                this.lblTotalBalance.Text = customerBE.Balance.ToString("0.00");
                            }
                            else
                            {
                                this.lblTotalBalance.Text = "";
                            }
                        }
                        else
                        {
                            this.lblTotalBalance.Text = minimumTotal.ToString("0.00");
                            UpdateFooterForCardTotal(minimumTotal);
                        }

                        // The "M0$" top-up row raises the total but is filtered out of the visible
                        // list.
                        _dataGridList.ModifyList(documentBodyList.Where(o => !o.ItemDescription.Equals("M0$")).ToList());
                    }
                }

                // Runs after every outcome, including locked and warning cards, as long as a
                // clearing delay is configured and no countdown is already running.
                if (_controller.Preferences.TimeoutPaymentShow > 0 && !hideTotalsBackgroundWorker.IsBusy)
                {
                    hideTotalsBackgroundWorker.RunWorkerAsync();
                }
                fxdGradientTotalsFooter.HideAll();
                fxdGradientTotalsFooter.ShowAll();

                // Auto-close changes the card's status, and a non-zero result shows the card again
                // with its new state. The nested call runs this whole tail once more; the worker
                // is already busy by then, so it is not restarted.
                if (doAutoClose && _controller.updateCardStatus(2, cardNumber) != 0)
                {
                    ShowCardStatus(cardNumber);
                }

                // Showing a card brings the card view back from the advertisements, or restarts
                // the inactivity countdown.
                if (CheckCardVerification())
                {
                    ScreenPause(true);
                }

                // Entry-price labels apply only to initialized-cards-only series on verification
                // terminals. A positive minimum shows "Valor Mínimo:" with max(consumed, minimum),
                // or with the closed card's total; otherwise a positive entry price shows "Preço
                // Entrada:". For example, consumed 0 and minimum 15 show 15.00.
                if (serieDiscountBE != null && serieDiscountBE.InitializedCardsOnly && _isCardVerification)
                {
                    GetPhoto(customerBE, cardNumber);

                    decimal total = Math.Max(consumedTotal, minimumValue);

                    if (minimumValue > 0)
                    {
                        _isMinimumCardTotal = true;

                        if (_isBoardClosed)
                        {
                            total = _cardTotal;
                        }
                        CheckAndVerifyEntryPrice(null, true, total);

                    }
                    else if (serieDiscountBE != null && serieDiscountBE.EntryPrice > 0)
                    {
                        CheckAndVerifyEntryPrice(serieDiscountBE, false);
                    }
                    // total is 0 only when both the consumed amount and the minimum are not
                    // positive. UpdateFooterForCardTotal then falls back to the series entry
                    // price.
                    if (total == 0)
                    {
                        if (_isBoardClosed)
                        {
                            consumedTotal = _cardTotal;
                        }

                        this.UpdateFooterForCardTotal(consumedTotal, serieDiscountBE);
                    }
                }

                // Sets the visibility of the verification labels. When the card has a series but
                // no record, the lines list is hidden.
                this.AddComponents(true, cardObject, serieDiscountBE);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        /// <summary>
        /// 14474 is the default text id when no remote state is available (a card without its row
        /// has none) or the state matches nothing.
        /// </summary>
        private int GetCardTransactionState(SaleZoneAreaObjectBE cardObject)
        {
            // Without a card record no remote call is made.
            var cardStateFromTorleDor = cardObject == null ? null : GetCardStateFromTorleDor(cardObject.Id);
            var text = 14474;

            if (cardStateFromTorleDor != null)
            {
                // States are compared after trimming and upper-casing, so "billRequested " matches
                // BILLREQUESTED and gives 42638; the payment state is then not examined.
                text = (cardStateFromTorleDor.BillingState.Trim().ToUpperInvariant()) switch
                {
                    "BILLINGFINALIZED" => 42638,
                    "BILLREQUESTED" => 42638,
                    _ => 14474,
                };

                // The payment state is checked only when the billing state gave the default text;
                // three payment values map to 44858.
                if (text == 14474)
                {
                    text = (cardStateFromTorleDor.PaymentState.Trim().ToUpperInvariant()) switch
                    {
                        "PENDING" => 44858,
                        "SUCCESS" => 44858,
                        "NOTYETINITIATEDBYCUSTOMER" => 44858,
                        _ => 14474,
                    };
                }
            }

            return text;
        }
        private CardInMemoryState GetCardStateFromTorleDor(int cardId)
        {
            try
            {
                // Without TorleDor settings, no remote call is made and the card gets the default
                // text.
                if (GlobalVars.GlobalTorleDorSettings is null)
                {
                    return null;
                }


                // A new login is made on every lookup, using the stored username and password.
                var loginRequest = new TorleDorLoginRequest
                {
                    Username = GlobalVars.GlobalTorleDorSettings.Username,
                    Password = GlobalVars.GlobalTorleDorSettings.Password
                };

                // Both remote calls are waited on synchronously with GetResult, so the calling
                // thread, which here is the one running ShowCardStatus, waits for the token and
                // then the card state. The trailing 10 is passed through unchanged.
                var token = _torledorService.AuthenticateGetToken(loginRequest);
                return _torledorService.GetCardInMemoryState(token.GetAwaiter().GetResult(), GlobalVars.GlobalTorleDorSettings.BusinessId, cardId, 10)
                    .GetAwaiter()
                    .GetResult();
            }
            catch (Exception ex)
            {
                // Any failure in login or lookup is logged and returns null, which
                // GetCardTransactionState turns into the default text.
                Log.Write(ex);
                return null;
            }
        }

        private void ReopenCardButtonButtonClicked(object o, ButtonReleaseEventArgs args)
        {
            // Clicks count only while a card is remembered and its series is
            // initialized-cards-only; otherwise nothing happens.
            if (_currentCard is null)
            {
                return;
            }

            if (!(_currentSerieDiscount?.InitializedCardsOnly ?? false))
            {
                return;
            }

            // The card is reactivated with the status it had when the button was offered. A result
            // of -1 leaves the button and the texts as they were.
            if (new XCardController(this._controller.Database).ActivateCurrentCardStatus(_currentCard.Id, _currentCard.Status) != -1)
            {
                this.lblTotalLabel.Text = Lang.Translate(14472);
                this._stateColor = new Gdk.Color(0, 0xff, 0).ToCairoColor();

                // After a successful reopen the state reads green 14472, and the button and the
                // remembered card are cleared.
                if (this._reopenCardButton.Parent != null)
                {
                    this._currentCard = null;
                    this.fxdFooter.Remove(this._reopenCardButton);
                    this.fxdFooter.ShowAll();
                }
            }
        }
        private void SetPrepaidCardRules(SeriesDiscountBE serieDiscountBE, int cardNumber, bool isPrepaidCard)
        {
        }

        /// <summary>
        /// Shows a red message with an empty balance and an empty list, and clears the photo and
        /// the verification labels. It is called for locked, unknown and series-less cards.
        /// </summary>
        public void SetWarningMessageForCard(string title)
        {
            this.lblTotalLabel.Text = title;
            this.lblTotalBalance.Text = "";

            _dataGridList.ModifyList(new List<DocumentBodyBE>());
            this._stateColor = new Gdk.Color(0xff, 0, 0).ToCairoColor();
            this.clearfxdClienteImag(true);
            this.fxdTotals.ShowAll();
        }

        /// <summary>
        /// Attaches the expose handlers for the rounded panels and creates the command receiver. It
        /// runs once from each layout builder, after the panels exist.
        /// </summary>
        private void UIBehavoir()
        {
            fxdGradientTotals.ExposeEvent += HandleExposeEvent;
            fxdGradientTotalsFooter.ExposeEvent += HandleExposeEvent1;

            // The CommandReceiver is given this window and the controller; the field keeps the
            // instance referenced for the window's lifetime.
            _keyboardListener = new CommandReceiver(this, _controller);

            if (_isCardVerification)
            {
                // The photo and total panel is drawn only in the verification layout, the only one
                // that creates it.
                fixedTotalAndEntryWithPhoto.ExposeEvent += DrawRoundedRectangleOnExpose;
            }
        }

        void HandleButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            // The static flag is set on every press, whether the panel is being opened or closed.
            CommandReceiver.flagConfiguration = true;

            // Toggles between the preferences panel and the card view. Closing the panel brings
            // back the video (when enabled), the totals and, in verification, the labels. Opening
            // it hides them.
            if (this.preferencesWT.Visible)
            {
                this.preferencesWT.Hide();
                if (_controller.Preferences.VideoEnabled && _socket != null)
                {
                    this._socket.ShowAll();
                }
                fxdTotals.ShowAll();
                fxdTotalsHeader.ShowAll();

                if (_isCardVerification)
                {
                    AddComponents(true);
                }
            }
            else
            {
                if (_socket != null)
                {
                    this._socket.HideAll();
                }
                fxdTotals.HideAll();
                fxdTotalsHeader.HideAll();
                this.preferencesWT.Show();

                if (_isCardVerification)
                {
                    AddComponents(false);
                }
            }
        }

        /// <summary>
        /// Paints the footer's rounded panel. Each rounded rectangle starts at the top edge, then
        /// traces four 90-degree arcs clockwise from the top-right corner, and Fill closes the
        /// path. The verification size is 310x100 with radius 8, all scaled.
        /// </summary>
        void HandleExposeEvent1(object o, ExposeEventArgs args)
        {
            using (var cr = CairoHelper.Create(fxdGradientTotalsFooter.GdkWindow))
            {
                double radius = ScaleUtil.scaleHeight(8);
                double degrees = Math.PI / 180.0;

                double x = args.Event.Area.X + ScaleUtil.scale(5);
                double y = args.Event.Area.Y;

                int width = ScaleUtil.scale(310);
                int height = ScaleUtil.scaleHeight(100);

                // Consultation uses a larger 600x200 panel with a corner radius of scale(40) and
                // then draws the state panel over it.
                if (_controller.Preferences.TerminalType == TerminalType.CARD_CONSULTATION)
                {
                    width = ScaleUtil.scale(600);
                    height = ScaleUtil.scaleHeight(200);
                    radius = ScaleUtil.scale(40);
                }
                else
                {
                    width = ScaleUtil.scale(310);
                    height = ScaleUtil.scaleHeight(100);
                }

                cr.MoveTo(x + radius, y);
                cr.Arc(x + width - radius, y + radius, radius, -90 * degrees, 0 * degrees);
                cr.Arc(x + width - radius, y + height - radius, radius, 0 * degrees, 90 * degrees);
                cr.Arc(x + radius, y + height - radius, radius, 90 * degrees, 180 * degrees);
                cr.Arc(x + radius, y + radius, radius, 180 * degrees, 270 * degrees);
                cr.Color = _controller.Preferences.BackgroundColor.ToCairoColor();
                cr.Fill();

                // With unscaled values: the small inner rectangle is 600-472-15 = 113 wide and
                // 200-115-15 = 70 high, with radius 40-32 = 8, at (x+480, y+150). The state panel
                // is then 113+472 = 585 by 70+115 = 185 with radius 35, shifted by stateRadius 7,
                // and filled last with _stateColor.
                if (_controller.Preferences.TerminalType == TerminalType.CARD_CONSULTATION)
                {
                    double stateRadius = ScaleUtil.scaleHeight(7);
                    width = width - ScaleUtil.scale(472) - ScaleUtil.scale(15);
                    height = height - ScaleUtil.scaleHeight(115) - ScaleUtil.scale(15);
                    radius -= ScaleUtil.scaleHeight(32);
                    x = x + ScaleUtil.scale(480);
                    y = y + ScaleUtil.scaleHeight(150);

                    cr.Arc(x + width - radius + stateRadius, y + radius + stateRadius, radius, -90 * degrees, 0 * degrees);
                    cr.Arc(x + width - radius + stateRadius, y + height - radius + stateRadius, radius, 0 * degrees, 90 * degrees);
                    cr.Arc(x + radius + stateRadius, y + height - radius + stateRadius, radius, 90 * degrees, 180 * degrees);
                    cr.Arc(x + radius + stateRadius, y + radius + stateRadius, radius, 180 * degrees, 270 * degrees);
                    cr.Color = _controller.Preferences.BackgroundColor.ToCairoColor();
                    cr.Fill();

                    x = x - ScaleUtil.scale(480);
                    y = y - ScaleUtil.scaleHeight(150);
                    width = width + ScaleUtil.scale(472);
                    height = height + ScaleUtil.scaleHeight(115);
                    radius = radius + ScaleUtil.scaleHeight(27);

                    cr.MoveTo(x + radius, y + stateRadius);
                    cr.Arc(x + width - radius + stateRadius, y + radius + stateRadius, radius, -90 * degrees, 0 * degrees);
                    // A zero-radius arc makes the bottom-right corner of the state panel square,
                    // while the other three corners stay rounded.
                    cr.Arc(x + width - 0 + stateRadius, y + height - 0 + stateRadius, 0, 0 * degrees, 90 * degrees);
                    cr.Arc(x + radius + stateRadius, y + height - radius + stateRadius, radius, 90 * degrees, 180 * degrees);
                    cr.Arc(x + radius + stateRadius, y + radius + stateRadius, radius, 180 * degrees, 270 * degrees);
                    cr.Color = _stateColor;
                    cr.Fill();
                }
                cr.Target.Dispose();
                cr.Dispose();
            }
        }

        /// <summary>
        /// Paints the scale(310) by scaleHeight(600) rounded panel, radius 8, behind the lines
        /// list, starting at the exposed area's origin.
        /// </summary>
        void HandleExposeEvent(object o, ExposeEventArgs args)
        {
            using (var cr = CairoHelper.Create(fxdGradientTotals.GdkWindow))
            {
                double radius = ScaleUtil.scaleHeight(8);
                double degrees = Math.PI / 180.0;

                double x = args.Event.Area.X + ScaleUtil.scaleHeight(5);
                double y = args.Event.Area.Y;

                int width = ScaleUtil.scale(310);
                int height = ScaleUtil.scaleHeight(600);

                cr.MoveTo(x + radius, y);
                cr.Arc(x + width - radius, y + radius, radius, -90 * degrees, 0 * degrees);
                cr.Arc(x + width - radius, y + height - radius, radius, 0 * degrees, 90 * degrees);
                cr.Arc(x + radius, y + height - radius, radius, 90 * degrees, 180 * degrees);
                cr.Arc(x + radius, y + radius, radius, 180 * degrees, 270 * degrees);
                cr.Color = _controller.Preferences.BackgroundColor.ToCairoColor();
                cr.Fill();
                cr.Target.Dispose();
                cr.Dispose();
            }
        }

        public void ShowInboxMessage(InboxMessagePriority priority, string title, string msg)
        {
            UIUtils.ShowInboxMessage(this, priority, title, msg);
        }

        /// <summary>
        /// Removes and destroys the current imageCustomer from fxdFooter before loading, but does
        /// not null the field; callers assign the returned image to it. The file is read to fit
        /// 120x140 (scaled) with its aspect ratio kept, then ScaleSimple forces exactly that size.
        /// </summary>
        private Image GetCustomerImage(CustomerBE customer)
        {
            try
            {
                if (this.imageCustomer != null)
                {
                    this.fxdFooter.Remove(this.imageCustomer);
                    this.imageCustomer.Pixbuf?.Dispose();
                    this.imageCustomer.Destroy();
                }
            }
            catch
            {

            }

            if (customer == null)
            {
                return null;
            }

            try
            {
                return new Image(new Pixbuf(customer.PicturePath, ScaleUtil.scale(120), ScaleUtil.scaleHeight(140)).ScaleSimple(ScaleUtil.scale(120), ScaleUtil.scaleHeight(140), Gdk.InterpType.Bilinear));
            }
            catch (Exception ex)
            {
                Log.Write("Cant load customer image..");
                Log.Write(ex);
                return null;
            }
        }

        private void LoadAndDisplayCompanyLogo()
        {
            // The logo file sits in the system image folder. fxddefaultLogo is created even when
            // the file is missing, because both layouts Put it unconditionally.
            string defaultLogo = Constant.PathImageSystem + "logodiscoP.png";

            fxddefaultLogo = new Fixed();

            if (File.Exists(defaultLogo))
            {
                // Loaded to fit 500x120 with its aspect ratio kept, at (300,200) inside its
                // container; the layouts offset the container to move it.
                this.defaultLogoImage = new Image(new Pixbuf(defaultLogo, 500, 120));
                fxddefaultLogo.Put(defaultLogoImage, 300, 200);
            }

            // Verification terminals also get two separators at y 550, in unscaled pixels. Their
            // clock labels are filled immediately so they are not blank until the first 60-second
            // tick.
            if (CheckCardVerification())
            {
                var vSeparator = new VSeparator();
                vSeparator.SetSizeRequest(600, 500);
                fxdHomeLogo.Put(vSeparator, 0, 550);

                var hSeparator = new HSeparator();
                hSeparator.SetSizeRequest(1200, 2);
                fxdHomeLogo.Put(hSeparator, 0, 550);

                this.lblHour.Text = DateTime.Now.ToString("HH:mm");
                this.lblDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
            }
        }

        public static bool CheckCardVerification()
        {

            // Control's configuration
            CardVerificator_Controller _configController = new CardVerificator_Controller();
            // Builds a fresh controller on every call and reads its Preferences, not the window's
            // _controller, so each call reflects what that new controller loads. Only
            // CARD_VERIFICATION gives true.
            if (_configController.Preferences.TerminalType == TerminalType.CARD_VERIFICATION)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the photo in the verification panel. The old image is removed from
        /// fxdClienteImage (when it is a child there), its pixels are disposed and the widget is
        /// destroyed. The replacement is placed at (scale(630), 342) in
        /// fixedTotalAndEntryWithPhoto.
        /// </summary>
        private void LoadCustomerPhoto(Widget newImageCustomer, Socket _socket)
        {

            // Clean up the old image if it exists
            if (imageCustomer != null)
            {
                // Remove and dispose of the existing customer image
                if (fxdClienteImage.Children.Contains(imageCustomer))
                {
                    fxdClienteImage.Remove(imageCustomer);
                }

                imageCustomer.Pixbuf?.Dispose();
                imageCustomer.Destroy();
                imageCustomer = null;
            }

            // Safely cast and check before adding to UI
            if (newImageCustomer is Image image && image.Pixbuf != null)
            {
                imageCustomer = image;

                borderBox = new EventBox();
                borderBox.Add(imageCustomer);

                fxdClienteImage.Add(imageCustomer);

                fixedTotalAndEntryWithPhoto.Put(borderBox, ScaleUtil.scale(630), 342);
            }
        }
        private void clearfxdClienteImag(bool status = false)
        {
            // The consultation layout never creates the verification labels, so returning early
            // also keeps the status branch from touching null labels.
            if (!_isCardVerification)
            {
                return;
            }

            // Remove and hide the border box if it exists
            if (borderBox != null)
            {
                borderBox.Hide();
                fxdClienteImage.Remove(borderBox);
                borderBox = null;
            }

            // Remove, dispose, and destroy the customer image if it exists
            if (imageCustomer != null)
            {
                fxdClienteImage.Remove(imageCustomer);
                imageCustomer.Pixbuf?.Dispose();
                imageCustomer.Destroy();
                imageCustomer = null;
            }

            // With status true, the four verification labels are blanked as well as the photo
            // being removed.
            if (status)
            {
                lbDescriptionlValue.Text = string.Empty;
                lblTotalBalance.Text = string.Empty;
                lblConsumptionValue.Text = string.Empty;
                lblPriceValue.Text = string.Empty;
            }
        }

        /// <summary>
        /// The entry price takes precedence over the minimum, and only that case returns true.
        /// serieDiscountBE must be non-null whenever isEntryPriceBalance is true;
        /// CheckAndVerifyEntryPrice ensures this.
        /// </summary>
        public bool VerifyEntryPrice(SeriesDiscountBE serieDiscountBE, decimal minimumValue, bool isEntryPriceBalance, bool isValueMinimun)
        {
            // The separate price label is shown only for the entry price. The minimum is written
            // into lblTotalBalance instead.
            lblPriceValue.Visible = isEntryPriceBalance;

            if (isEntryPriceBalance)
            {
                ConfigureEntryPriceLabels(serieDiscountBE.EntryPrice, "Preço Entrada:");
                return true;

            }
            else if (isValueMinimun)
            {
                ConfigureEntryPriceLabels(minimumValue, "Valor Mínimo:", true);
            }
            return false;
        }

        /// <summary>
        /// Re-places the description and the balance in fxdFooter. They are removed first, because
        /// a GTK Fixed cannot Put a widget that already has a parent.
        /// </summary>
        private void ConfigureEntryPriceLabels(decimal value, string label, bool operationType = false)
        {
            lbDescriptionlValue.Text = label;

            RemoveFromFooter(lblTotalBalance, lbDescriptionlValue);
            fxdFooter.Put(lbDescriptionlValue, 130, 330);

            // Minimum case: the balance shows the value with the currency, for example "15.00 "
            // plus the symbol, at (scale(330), 328). Entry-price case: the consumption caption and
            // the price label carry the value, and the balance is only moved to (scale(210), 278)
            // with its existing text.
            if (operationType)
            {
                lblTotalBalance.Text = value.ToString("0.00") + " " + currencySymbol;
                fxdFooter.Put(lblTotalBalance, ScaleUtil.scale(330), 328);
            }
            else
            {
                lblConsumptionValue.Text = Lang.Translate(40438);
                lblPriceValue.Text = value.ToString("0.00") + " " + currencySymbol;
                fxdFooter.Put(lblTotalBalance, ScaleUtil.scale(210), 278);
            }
        }

        public void CheckAndVerifyEntryPrice(SeriesDiscountBE serieDiscountBE, bool isValueMinimun, decimal minimumValue = 0)
        {
            // Does nothing unless the terminal is CARD_VERIFICATION. An entry price counts only
            // when the series exists and its price is positive.
            if (!CheckCardVerification()) { return; }
            bool isEntryPriceBalance = serieDiscountBE != null && serieDiscountBE.EntryPrice > 0;

            if (isEntryPriceBalance || isValueMinimun)
            {
                VerifyEntryPrice(serieDiscountBE, minimumValue, isEntryPriceBalance, isValueMinimun);
            }
        }

        private string GetCurrencySymbol()
        {
            // Two client country codes map to fixed symbols; any other code uses the current
            // culture's currency symbol at the time of the call.
            return SolroMex.ClientCountryCode switch
            {
                244 => "Kz",
                351 => "€",
                _ => System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol
            };
        }

        /// <summary>
        /// Sets the size request, then moves the element within fxdFooter. The null-conditional
        /// skips the move while fxdFooter has not been built.
        /// </summary>
        private void SetElementFullScreen(Widget element, int offsetX = 0, int offsetY = 0, int width = 0, int height = 0)
        {
            element.WidthRequest = width;
            element.HeightRequest = height;

            fxdFooter?.Move(element, offsetX, offsetY);
        }

        private void SetInactivityTimer(int timeoutDelayInSeconds)
        {
            // The delay is given in seconds, so 30 becomes a 30000 ms interval. The timer repeats
            // every interval until ScreenPause stops it.
            inactivityTimer = new Timer(timeoutDelayInSeconds * 1000);
            inactivityTimer.Elapsed += (sender, e) =>
            {
                // Runs on a pool thread, so the widget work is queued to the GTK thread.
                // ScreenPause(false) may pause adTimer, and the Change call after it restarts the
                // pictures immediately, so this order decides that the pictures keep running.
                Application.Invoke((senderObject, ea) =>
                {
                    inactivityExpired = true;
                    isAdRunning = true;
                    ScreenPause(false);
                    adTimer?.Change(0, _controller.Preferences.TimeoutPictureDelay * 1000);
                });
            };

            inactivityTimer.Start();
        }
        /// <summary>
        /// status true means a card is being shown, and false means the idle period began. Pictures
        /// and video are handled separately: pictures are built once and then toggled through
        /// ResetUI and adTimer, while video is built per idle period and torn down on the next
        /// card.
        /// </summary>
        private void ScreenPause(bool status)
        {
            // inactivityExpired can only become true inside the timer's handler, so the code past
            // this return runs only once inactivityTimer exists. Before the first expiry a scan
            // just restarts the countdown.
            if (!inactivityExpired && CheckCardVerification())
            {
                ResetInactivityTimer();
                return;
            }

            // The first time through, the advertisement area is built; later calls restart the
            // countdown, switch the visible widgets and pause the picture timer.
            if (_controller.Preferences.PictureEnabled && imageArea == null)
            {
                AddAdvertisements(null, ScaleUtil.ResolutionWidth, ScaleUtil.ResolutionHeight);
            }

            else if (_controller.Preferences.PictureEnabled && imageArea != null)
            {
                inactivityTimer.Interval = _controller.Preferences.TimeoutInactivityDelay * 1000;
                inactivityTimer.Start();

                ResetUI(status);

                adTimer?.Change(-1, -1);
            }

            // Idle with video: the socket is built once per idle period, and the countdown is
            // stopped so the video plays until the next card.
            if (_controller.Preferences.VideoEnabled && !status)
            {
                if (videoPresented)
                {
                    AddAdvertisements(null, 0, 0);
                    videoPresented = false;
                }

                inactivityTimer.Stop();
                return;
            }

            // A card is shown while video exists: the countdown restarts, the player is killed if
            // still running and disposed, and the socket is destroyed. videoPresented is set so
            // that the next idle period builds a new socket.
            if (_socket != null)
            {
                videoPresented = true;
                inactivityTimer.Interval = _controller.Preferences.TimeoutInactivityDelay * 1000;
                inactivityTimer.Start();
                if (VideoProcess != null)
                {
                    try
                    {
                        // Kill on a process that has already ended throws; the HasExited check and
                        // the empty catch let the teardown go on regardless.
                        if (!VideoProcess.HasExited)
                        {
                            VideoProcess.Kill();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    VideoProcess.Dispose();
                    VideoProcess = null;
                }
                _socket.Destroy();
            }
        }
        public void ResetUI(bool status)
        {

            // Takes the first direct Image child of fxdHomeLogo, whichever was put there first, as
            // the logo to show or hide.
            var imageLogo = fxdHomeLogo.Children.OfType<Widget>().FirstOrDefault(child => child as Image != null) as Image;

            // true brings the card view back: picture hidden, logo, card number and footer panel
            // shown, and both ad flags cleared. false hides those card widgets and leaves the
            // advertisement picture as it is.
            if (status)
            {
                videoPresented = false;
                isAdRunning = false;

                imageArea?.HideAll();
                defaultLogoImage?.ShowAll();
                lblCardNumber?.ShowAll();
                fxdGradientTotalsFooter?.ShowAll();

                if (imageLogo != null)
                {
                    imageLogo.Show();
                }
            }
            else
            {
                defaultLogoImage?.Hide();
                lblCardNumber?.Hide();
                fxdGradientTotalsFooter?.Hide();
                imageLogo?.Hide();

                return;
            }
        }

        /// <summary>
        /// Sets the visibility of the verification labels and panels. Called with true after a card
        /// display or when the preferences panel closes, and with false when the panel opens;
        /// consultation terminals return at once.
        /// </summary>
        private void AddComponents(bool status, SaleZoneAreaObjectBE cardObject = null, SeriesDiscountBE serieDiscountBE = null)
        {
            if (!_isCardVerification)
            {
                return;
            }

            // When a minimum applies, the consumption caption stays hidden even while the other
            // labels are shown.
            bool isPriceVisible = _isMinimumCardTotal ? false : status;

            this.SetVisibility(lbDescriptionlValue, status);
            this.SetVisibility(lblTotalBalance, status);
            this.SetVisibility(lblConsumptionValue, isPriceVisible);
            this.SetVisibility(lblPriceValue, status);

            fxdClienteImage.Visible = true;

            // Showing: with a series, the lines list is hidden when the card has no record and
            // shown otherwise; without a series its visibility is left alone.
            if (status)
            {
                fixedTotalAndEntryWithPhoto.ShowAll();

                if (serieDiscountBE != null)
                {
                    if (cardObject == null)
                    {
                        fxdTotals.HideAll();
                        return;
                    }
                    fxdTotals.ShowAll();
                }
            }
            else
            {
                // Hiding: the lines list stays visible only when both a series and a card record
                // are passed. The calls without arguments from the preferences toggle therefore
                // hide it.
                fixedTotalAndEntryWithPhoto.HideAll();

                if (serieDiscountBE != null && cardObject != null)
                {
                    fxdTotals.ShowAll();
                }
                else
                {
                    fxdTotals.HideAll();
                }
            }
        }

        private void SetVisibility(Widget widget, bool status)
        {
            if (widget != null)
            {
                widget.Visible = status;
            }
        }

        /// <summary>
        /// Builds either the embedded video, a rotating picture area, or a plain large logo, and
        /// then a banner below. The fxdHomeLogo parameter is not used for placement; every Put goes
        /// through this.fxdHomeLogo.
        /// </summary>
        private void AddAdvertisements(Fixed fxdHomeLogo, int fxdHomeWidth, int fxdHomeHeight)
        {
            // Offsets handed to SetElementFullScreen for the verification video.
            int xWindow = -207;
            int yWindow = 500;

            try
            {
                if (_controller.Preferences.VideoEnabled)
                {
                    _socket = new Socket();
                    _socket.WidthRequest = ScaleUtil.scale(632);
                    _socket.HeightRequest = ScaleUtil.scaleHeight(450);
                    _socket.Visible = true;
                    // The player can only start once the socket has a native window, so it is
                    // launched from Realized. It is told to embed into that window id (-wid), loop
                    // without end (-loop 0) and match the socket's scaled 632x450 size.
                    _socket.Realized += (a, e) =>
                    {
                        xid = (int)_socket.Id;
                        VideoProcess = new Process();
                        VideoProcess.StartInfo.FileName = "mplayer.exe";
                        // Double quotes are stripped from VideoURI, so the path stays one quoted
                        // argument.
                        VideoProcess.StartInfo.Arguments = "-wid " + xid + " -loop 0 -slave −nocolorkey -framedrop -really-quiet -zoom -x " + ScaleUtil.scale(632) + " -y " + ScaleUtil.scaleHeight(450) + " -msglevel all=-1 \"" + _controller.Preferences.VideoURI.Replace("\"", "") + "\"";
                        VideoProcess.StartInfo.RedirectStandardInput = true;
                        VideoProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        VideoProcess.StartInfo.UseShellExecute = false;
                        VideoProcess.StartInfo.CreateNoWindow = true;

                        // An empty VideoURI leaves the process object created but not started.
                        if (!_controller.Preferences.VideoURI.Equals(""))
                        {
                            VideoProcess.Start();
                            Console.WriteLine("should be running now");
                        }
                    };
                    _socket.ModifyBg(StateType.Normal, new Gdk.Color(0, 0, 0));
                    xid = (int)_socket.Id;

                    // Verification: the socket is put near the home area's origin and then resized
                    // to the resolution minus 10 by 223; at 1280x800 that is 1270x577.
                    if (CheckCardVerification())
                    {
                        this.fxdHomeLogo.Put(_socket, ScaleUtil.scale(2), 2);
                        SetElementFullScreen(_socket, xWindow, yWindow, ScaleUtil.ResolutionWidth - 10, ScaleUtil.ResolutionHeight - 223);
                    }
                    else
                    {
                        this.fxdHomeLogo.Put(_socket, ScaleUtil.scale(20), 200);
                        // The logo here is a square a quarter of the home width wide, starting 100
                        // pixels left of centre; with a width of 700 that is 175x175 at x 250.
                        this.fxdHomeLogo.Put(UIUtils.GenerateImage(_controller.Preferences.LogoURI, fxdHomeWidth / 4, fxdHomeWidth / 4), fxdHomeWidth / 2 - 100, 0);
                    }
                }
                else
                {
                    if (_controller.Preferences.PictureEnabled)
                    {
                        try
                        {
                            imageArea = new Image();
                            this.fxdHomeLogo.Put(UIUtils.GenerateImage(_controller.Preferences.LogoURI, fxdHomeWidth / 4, fxdHomeWidth / 4), fxdHomeWidth / 2 - 100, 0);
                            this.fxdHomeLogo.Put(imageArea, ScaleUtil.scale(20), 160);

                            int loopCount = 0;

                            // png, jpg and gif files are collected recursively and duplicates
                            // dropped. A missing folder throws into the empty catch below, leaving
                            // imageArea created but no picture timer.
                            var picturesUri = new string[] { "*.png", "*.jpg", "*.gif" }.SelectMany(i => Directory.GetFiles(_controller.Preferences.PicturesURI, i, SearchOption.AllDirectories)).Distinct().ToArray();

                            if (picturesUri != null)
                            {
                                // Fires at once and then every TimeoutPictureDelay seconds; a
                                // delay of 0 fires only once. Each tick runs on a pool thread and
                                // queues the picture change to the GTK thread.
                                adTimer = new System.Threading.Timer(delegate
                                {
                                    Application.Invoke((i, e) =>
                                    {
                                        try
                                        {

                                            imageArea.HideAll();
                                            // Each picture is scaled to scale(632) by 450. A file
                                            // that cannot be read, or an empty list, throws into
                                            // the empty catch and that tick shows nothing new.
                                            Pixbuf picture = new Pixbuf(picturesUri[loopCount]).ScaleSimple(ScaleUtil.scale(632), 450, Gdk.InterpType.Bilinear);

                                            imageArea.Pixbuf = picture;
                                            imageArea.ShowAll();

                                            // On verification terminals the picture is moved to
                                            // (200,100) and the card widgets are hidden while it
                                            // shows.
                                            if (CheckCardVerification())
                                            {
                                                int xpos = 200;
                                                int ypos = 100;

                                                this.fxdHomeLogo.Move(imageArea, xpos, ypos);
                                                ResetUI(false);
                                            }

                                            // The index wraps after the last file; with three
                                            // files it goes 0, 1, 2, 0.
                                            loopCount = loopCount < picturesUri.Length - 1 ? loopCount + 1 : 0;
                                        }
                                        catch
                                        {
                                        }
                                    });
                                }, null, 0, _controller.Preferences.TimeoutPictureDelay * 1000);

                                adTimer.InitializeLifetimeService();
                                // Marks the advertisements as running only on CARD_VERIFICATION
                                // terminals.
                                isAdRunning = CheckCardVerification();
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // Without video or pictures, the logo is a square half the home width
                        // wide, placed 180 left and 140 above the centre; with 700x700 that is
                        // 350x350 at (170, 210).
                        fxdHomeLogo.Put(UIUtils.GenerateImage(_controller.Preferences.LogoURI, fxdHomeWidth / 2, fxdHomeWidth / 2), fxdHomeWidth / 2 - 180, fxdHomeHeight / 2 - 140);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in the video or picture setup shows the logo error dialog with the
                // logo URI.
                UIUtils.ShowMessageDialog(this, Lang.Translate(14468).Replace("|IMG|", _controller.Preferences.LogoURI));
            }

            try
            {
                // The banner is attempted on every call, scale(650) by 120 at (scale(10), 620); a
                // failure shows its own dialog.
                this.fxdHomeLogo.Put(UIUtils.GenerateImage(_controller.Preferences.PubURI, ScaleUtil.scale(650), 120), ScaleUtil.scale(10), 620);
            }
            catch (Exception)
            {
                UIUtils.ShowMessageDialog(this, Lang.Translate(14469).Replace("|IMG|", _controller.Preferences.PubURI));
            }
        }

        private void ResetInactivityTimer()
        {
            // Stop followed by Start restarts the countdown from the full interval. The timer is
            // null when the delays never allowed it to be created.
            if (inactivityTimer != null)
            {
                inactivityTimer.Stop();
                inactivityTimer.Start();
            }
        }

        /// <summary>
        /// Would draw a nearly square-cornered panel (radius scaleHeight(8) - scaleHeight(7), 1
        /// when unscaled) of scale(650) by scaleHeight(165), at scale(120), scaleHeight(330) from
        /// the exposed area. It fills only when the terminal type is CARD_CONSULTATION.
        /// </summary>
        private void DrawRoundedRectangleOnExpose(object o, ExposeEventArgs args)
        {
            using (var cr = CairoHelper.Create(fixedTotalAndEntryWithPhoto.GdkWindow))
            {
                double radius = ScaleUtil.scaleHeight(8) - ScaleUtil.scaleHeight(7);
                double degrees = Math.PI / 180.0;

                double x = args.Event.Area.X + ScaleUtil.scale(115) + ScaleUtil.scale(5);
                double y = args.Event.Area.Y + ScaleUtil.scaleHeight(330);

                int width = ScaleUtil.scale(650);
                int height = ScaleUtil.scaleHeight(165);

                if (_controller.Preferences.TerminalType == TerminalType.CARD_CONSULTATION)
                {
                    // This is the positioning for the inner rectangle off the card verify backlayer EntryCardTotal Value's label.
                    cr.Arc(x + width - radius, y + radius, radius, -90 * degrees, 0 * degrees);
                    cr.Arc(x + width - radius, y + height - radius, radius, 0 * degrees, 90 * degrees);
                    cr.Arc(x + radius, y + height - radius, radius, 90 * degrees, 180 * degrees);
                    cr.Arc(x + radius, y + radius, radius, 180 * degrees, 270 * degrees);
                    cr.ClosePath();
                    cr.Color = _controller.Preferences.BackgroundColor.ToCairoColor();
                    cr.Fill();
                    cr.Target.Dispose();
                    cr.Dispose();
                }
            }
        }

        private void GetPhoto(CustomerBE customer, int cardNumber)
        {
            // The customer passed in is replaced by a fresh lookup for the card number. The photo
            // loads only when photos are enabled, the terminal is CARD_VERIFICATION and the
            // customer has a picture path.
            if (_controller.Preferences.ShowCustomerPhotoEnabled && CheckCardVerification())
            {
                customer = new CustomerController(_controller.Database).SelectCustomer(cardNumber, false);
                if (customer != null && customer.PicturePath != string.Empty)
                {
                    // GetCustomerImage first drops the previous image from fxdFooter;
                    // LoadCustomerPhoto then clears the verification panel and places the new one.
                    var customerImage = this.GetCustomerImage(customer);
                    if (customerImage != null)
                    {
                        LoadCustomerPhoto(customerImage, null);
                    }
                }
            }
        }

        private void UpdateFooterForCardTotal(decimal cardTotal, SeriesDiscountBE serieDiscountBE = null)
        {
            // Consultation terminals keep their own balance placement, so nothing is moved there.
            if (!_isCardVerification)
            {
                return;
            }

            RemoveFromFooter(lblTotalBalance);

            lblConsumptionValue.Text = Lang.Translate(40438);

            // A positive card total is shown as it is; otherwise the series entry price is shown,
            // or 0 without a series. For example, total 0 with entry price 10 gives "10.00 " plus
            // the symbol, and total 7.5 gives "7.50 " plus the symbol.
            decimal amount = cardTotal > 0 ? cardTotal : serieDiscountBE?.EntryPrice ?? 0;

            lblTotalBalance.Text = $"{amount:0.00} {currencySymbol}";
            fxdFooter.Put(lblTotalBalance, ScaleUtil.scale(220), 275);
        }

        /// <summary>
        /// Removes only widgets that really are children of fxdFooter, so callers can re-Put them
        /// afterwards; other widgets are ignored.
        /// </summary>
        private void RemoveFromFooter(params Gtk.Widget[] controls)
        {
            foreach (var control in controls)
            {
                if (fxdFooter.Children.OfType<Gtk.Widget>().Any(child => child == control))
                {
                    fxdFooter.Remove(control);
                }
            }
        }

        private void HandleCardVerificationRequested(object sender, EventArgs e)
        {
            // Restores the verification labels without card data; consultation terminals return
            // inside AddComponents.
            AddComponents(true);
        }

        /// <summary>
        /// Offers the reopen button for a closed card when the global configuration or the card's
        /// series allows reactivation. The series is the first entry of
        /// GlobalVars.GlobalListSeriesDiscount whose inclusive range holds the card.
        /// </summary>
        private void ShowReactivationButtonIfAllowed(int cardNumber, SaleZoneAreaObjectBE cardObject)
        {
            var seriesDiscountList = GlobalVars.GlobalListSeriesDiscount;
            if (seriesDiscountList == null || seriesDiscountList.Count == 0)
            {
                return;
            }

            SeriesDiscountBE matchingSerie = seriesDiscountList.FirstOrDefault(serie =>
                cardNumber >= serie.StartSerie &&
                cardNumber <= serie.EndSerie
            );

            if (matchingSerie is null)
            {
                return;
            }

            bool isReactivationAllowed = (_configMisc?.AllowCardReactivationOnDiscoP ?? false) || matchingSerie.AllowCardReactivationOnDiscoP;
            if (!isReactivationAllowed)
            {
                return;
            }

            // Remembered for ReopenCardButtonButtonClicked, which also needs this series to be
            // initialized-cards-only.
            _currentCard = cardObject;
            _currentSerieDiscount = matchingSerie;

            // The x offset is relative to fxdFooter, which in the verification layout sits at half the
            // width minus scale(300) (see 463), so the button ends up horizontally centred on screen.
            // Example at width 1280, a 300-wide button and scale(300)=300: 490 - 340 = 150. The
            // consultation layout's footer lies under the lines list, at the window's foot, so there
            // the button goes right under its total line.
            int x = ((ScaleUtil.ResolutionWidth - _reopenCardButton.WidthRequest) / 2) - ((ScaleUtil.ResolutionWidth / 2) - ScaleUtil.scale(300));
            // ShowCardStatus detaches the button through HideReopenCardButton before any card is
            // shown, so the Put calls here receive a widget without a parent.
            if (_controller.Preferences.TerminalType == TerminalType.CARD_CONSULTATION)
            {
                fxdFooter.Put(_reopenCardButton, 0, ScaleUtil.scaleHeight(30));
            }
            else
            {
                fxdFooter.Put(_reopenCardButton, x, 150);
            }

            // ShowAll is needed because the button's subtree was never shown on its own.
            fxdFooter.ShowAll();
        }

        private void HideReopenCardButton()
        {
            // Parent is non-null only while the button is placed. Clearing _currentCard makes a
            // click that arrives later do nothing.
            if (this._reopenCardButton?.Parent != null)
            {
                this._currentCard = null;
                this.fxdFooter.Remove(this._reopenCardButton);
                this.fxdFooter.ShowAll();
            }
        }
        /// <summary>
        /// A failure is logged and leaves GlobalTorleDorSettings as it was, so TorleDor lookups then
        /// return null.
        /// </summary>
        private void LoadTorleDorSetttings()
        {
            try
            {
                var representationProvider = new TorleDorConfigurationProvider();
                // The settings are stored globally, so every later TorleDor lookup in the process
                // uses them.
                GlobalVars.GlobalTorleDorSettings = representationProvider.Get();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
