/*
 * Shows a customer-facing window on a configured monitor that mirrors the current order: an item
 * grid, a summary table, a large total and a centred fiscal-number box, beside a media area. The
 * media area either embeds an external mplayer process or cycles pictures from a folder. The
 * constructor reads saved settings, resolves monitor geometry, builds widgets inside one Gtk.Fixed
 * and subscribes to static change events. Each handler refreshes grid and totals, then calls
 * ScreenPause, which restarts an inactivity timer. When that timer fires, the overlay hides and
 * the media fills the window until the next change. Timer callbacks reach widgets only through
 * Gtk.Application.Invoke.
 */
using Gtk;
using Gdk;
using System;
using System.Collections.Generic;
using System.Timers;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Linq;
using System.Diagnostics;
using System.IO;

namespace XRest
{
	public class SecondScreenUI
	{
		/// <summary>
		/// Tip rows exist only while suggested tips are allowed and the configured percent is above
		/// zero. ConfigureSummaryLabels creates the tip labels under this test, and every handler
		/// that writes them checks it again, so the labels are never touched while null.
		/// </summary>
		private bool TipsEnabled => GlobalVars.CanUseSuggestedTip && GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent > 0;
        /// <summary>
        /// Size of the blue total strip at the bottom right. The grid, header and summary table
        /// share the 375 width, so they line up in one right-hand column.
        /// </summary>
        int lbTotalWidth = 375;
        int lbTotalHeight = 90;

        int dgListWidth = 375;

        /// <summary>
        /// Distance from the screen bottom used to place the summary table. ConfigureSummaryLabels
        /// raises it to 120 when minimum-consumption or tip rows are added, so it has to run before
        /// the table is put into the Fixed.
        /// </summary>
        int summaryTableY = 110;

        /// <summary>
        /// Defaults that the constructor overwrites from SecondScreenConfig whenever a saved
        /// configuration exists. The timeout is the picture interval in milliseconds.
        /// </summary>
        int ConfigurableTimeout = 5000;
        string ConfigurablePictureDirectory = @"C:\Windows\Web\Wallpaper\Theme1";
        int FontSize = 46;
        Gdk.Color FontColor = new Gdk.Color(255, 255, 255);
        Gdk.Color LabelBackgroundColor = new Gdk.Color(32, 125, 155);
        bool UseBackgroundImage = true;
        string BackgroundImagePath = Constant.PathImageCommonControls + @"segundoEcrabg.png";
        Gdk.Color BackgroundColor = new Gdk.Color (0, 70, 85);
        bool UseVideoPlayer = true;
        /// <summary>
        /// Pause timer: when it elapses, the overlay is hidden and the media goes full screen. Its
        /// interval is set from PauseTime in seconds, and it is started only when pausing is active
        /// and some media is in use.
        /// </summary>
        System.Timers.Timer InactivityTimer = new System.Timers.Timer ();

		DataGridList<DocumentBodyBE> dgList;

		/// <summary>
		/// Static, so the running mplayer process can be reached from outside this window. It is
		/// assigned each time StartVideoProcess gets past the Mac check.
		/// </summary>
		public static Process VideoProcess;

		Label lbTotal;
		Fixed fix;
		Gtk.Window win;
		Gtk.Image imageArea;
        Socket videoSocket;

		// New Elements to total side
		Label subTotalLabel;
		Label subTotalValue;
		Label taxesLabel;
		Label taxesValue;
		Label discountsLabel;
		Label discountsValue;
		Label serviceTaxLabel;
	    Label serviceTaxeValue;
		Label MinimumConsumptionValue;
		Label MinimumConsumptionLabel;
		Label tipLabel;
		Label tipValue;

        int screenWidth;
        int screenHeight;
        int screenStartX;
        int screenStartY;
        int ScreenIndex;
        bool UseTransparentLabel = false;
        bool HideDataGrid = false;

        /// <summary>
        /// Index of the picture the slideshow timer shows next. It wraps to 0 after the last path.
        /// </summary>
        int picIndex = 0;
        string [] picturePaths;
        /// <summary>
        /// Parallel to picturePaths: for each index, a GIF fills only pixBufAnims and any other
        /// picture fills only pixBufs, so the other array holds null at that index.
        /// </summary>
        Gdk.Pixbuf [] pixBufs;
        Gdk.PixbufAnimation [] pixBufAnims;
        /// <summary>
        /// Discounted sum of the non-deleted lines. GetSaleZoneAreaObjectIdFromDocuments sets it as
        /// a side effect, and OnListChanged reads it right after to compute the remaining minimum.
        /// </summary>
        decimal totalPriceValue = 0;

        Gtk.Table summaryTable;
        Gtk.EventBox bgHeaderBox;
        Gtk.EventBox bgBox;
        Gtk.EventBox bgBoxWhite;
        Gtk.EventBox bgBoxShowVat;
        /// <summary>
        /// Whether inactivity pausing is configured. FullScreen records whether the media is
        /// currently stretched, so that activity can tell whether to restore or only restart the
        /// timer.
        /// </summary>
        bool PauseActive;
        bool FullScreen = false;
        /// <summary>
        /// Media sizes saved at setup. RestoreOriginalSize puts the media back to these after a
        /// full-screen pause.
        /// </summary>
        int OriginalVideoWidth;
        int OriginalVideoHeight;
        int OriginalImageAreaWidth;
        int OriginalImageAreaHeight;
        /// <summary>
        /// Static and shared by every instance. SetPauseTime changes it, and the new value reaches
        /// the timer the next time the constructor or RestoreOriginalSize sets the interval.
        /// </summary>
        static int PauseTime;
        HBox totalHBox;

        Label lblVatValue;
        Label lblVatTitle;

        /// <summary>
        /// Builds the whole window in a fixed order. Settings are loaded first, then geometry, then
        /// the background, then the overlay widgets when the grid is shown, then the media area
        /// (which shows the window), and finally the event subscriptions and the pause timer.
        /// </summary>
        public SecondScreenUI ()
		{
            ConfigProvider db = new ConfigProvider ();
			SecondScreenConfig ssConfig = new SecondScreenConfig ();
            if (db.ConfigExists (ssConfig)) {
                db.Get (ssConfig);
                ScreenIndex = ssConfig.Screen;
                // The configuration stores the timeout in seconds, and the timer needs
                // milliseconds. For example, 5 becomes 5000.
                ConfigurableTimeout = ssConfig.Timeout * 1000;
                ConfigurablePictureDirectory = ssConfig.Path;
                FontSize = ssConfig.TotalFontSize;
                // Colours are copied one channel at a time from three-element arrays, indexed 0
                // red, 1 green and 2 blue.
                FontColor.Red = ssConfig.FontColor [0];
                FontColor.Green = ssConfig.FontColor [1];
                FontColor.Blue = ssConfig.FontColor [2];
                UseTransparentLabel = ssConfig.UseTransparentLabel;
                LabelBackgroundColor.Red = ssConfig.LabelBackgroundColor [0];
                LabelBackgroundColor.Green = ssConfig.LabelBackgroundColor [1];
                LabelBackgroundColor.Blue = ssConfig.LabelBackgroundColor [2];
                UseBackgroundImage = ssConfig.UseBackgroundPicture;
                BackgroundImagePath = ssConfig.BackgroundPicturePath;
                BackgroundColor.Red = ssConfig.BackgroundColor [0];
                BackgroundColor.Green = ssConfig.BackgroundColor [1];
                BackgroundColor.Blue = ssConfig.BackgroundColor [2];
                HideDataGrid = ssConfig.HideDataGrid;
                UseVideoPlayer = ssConfig.UseVideoPlayer;
                PauseTime = ssConfig.PauseTime;
                PauseActive = ssConfig.PauseActive;
            }

            // Override config with monitor values
            if (IniFile.OverrideSecondScreenConfig) {
                screenWidth = IniFile.WSecondScreen;
                screenHeight = IniFile.HSecondScreen;
                screenStartX = IniFile.XSecondScreen;
                screenStartY = IniFile.YSecondScreen;
            }
            else {
                // Otherwise the geometry of the monitor at ScreenIndex is read. The origin is
                // taken one pixel up and left of the monitor's corner, and all four values are
                // written back to the ini file and saved.
                Gdk.Rectangle monitorGeometry = Screen.Default.GetMonitorGeometry (ScreenIndex);
                screenWidth = monitorGeometry.Width;
                screenHeight = monitorGeometry.Height;
                screenStartX = monitorGeometry.Left - 1;
                screenStartY = monitorGeometry.Top - 1;
                IniFile.WSecondScreen = screenWidth;
                IniFile.HSecondScreen = screenHeight;
                IniFile.XSecondScreen = screenStartX;
                IniFile.YSecondScreen = screenStartY;
                IniFile.Save ();
            }

            win = new Gtk.Window ("");
            win.WidthRequest = screenWidth;
            win.HeightRequest = screenHeight;
            win.CanDefault = false;
            win.CanFocus = false;
            win.DeleteEvent += Win_DeleteEvent;

            // Example for a 1920x1080 monitor without service tax. The grid height is
            // 1080-175-115=790, the media area is 1920-375-60=1485 wide, and it is 1080-40=1040
            // tall.
            int dgListHeight = screenHeight - 175 - (GlobalVars.GlobalXConfigBE.UsingServiceTax ? 120 : 115);
            int imgAreaWidth = screenWidth - 375 - 60;
            int imgAreaHeight = screenHeight - 40;

            fix = new Gtk.Fixed ();
            fix.WidthRequest = screenWidth;
            fix.HeightRequest = screenHeight;

            // The background picture is used only when enabled and the file exists. It is
            // stretched to the exact screen size with no aspect ratio kept, and it is put into the
            // Fixed first so later children sit over it.
            if (UseBackgroundImage && System.IO.File.Exists (BackgroundImagePath)) {
                Gtk.Image actualBackgroundImage = new Gtk.Image ();
                Gdk.Pixbuf backPixbuf = new Gdk.Pixbuf (BackgroundImagePath);
                actualBackgroundImage.Pixbuf = backPixbuf.ScaleSimple (screenWidth, screenHeight, Gdk.InterpType.Bilinear);
                fix.Put (actualBackgroundImage, 0, 0);
            }

            win.Add (fix);
            // Everything inside this block (grid, header, totals, summary and VAT box) exists only
            // when the grid is shown. Every later use of these fields is guarded by the same
            // HideDataGrid test.
            if (!HideDataGrid) {
                List<DocumentBodyBE> tempList;
                tempList = new List<DocumentBodyBE> (DocumentControllerBO.GetInstance ().GetList());
                // Comment and complement lines are filtered out. The same three-type filter is
                // repeated in every handler that fills the grid.
                tempList = tempList.Where (x => x.ItemType != (int)ItemType.comment && x.ItemType != (int)ItemType.Complement && x.ItemType != (int)ItemType.ComplementScreen).ToList ();
                bgBox = new Gtk.EventBox ();
                bgBox.WidthRequest = lbTotalWidth; //Largura equivalente ao menor tamanho possível no widget Client Spot
                bgBox.HeightRequest = lbTotalHeight;
                bgBox.ModifyBg (StateType.Normal, LabelBackgroundColor);
                // A transparent label means the event box gets no window of its own, so the
                // background colour set above is not painted and the background shows through.
                if (UseTransparentLabel) {
                    bgBox.VisibleWindow = false;
                }
                totalHBox = new Gtk.HBox();
                totalHBox.WidthRequest = lbTotalWidth;
                totalHBox.HeightRequest = lbTotalHeight;
                bgBox.Add(totalHBox);

                // The white frame is created here with a provisional 420x170 size. SetBgBoxShowVat
                // later resizes it to surround the VAT box by 10 pixels on each side.
                bgBoxWhite = new Gtk.EventBox();
                bgBoxWhite.WidthRequest = 420;
                bgBoxWhite.HeightRequest = 170;
                Gdk.Color colorWhite = new Gdk.Color(255, 255, 255);
                bgBoxWhite.ModifyBg(StateType.Normal, colorWhite);
                bgBoxWhite.VisibleWindow = false;

                Gtk.HBox hBoxWithWhiteBG = new Gtk.HBox ();
                hBoxWithWhiteBG.WidthRequest = 420;
                hBoxWithWhiteBG.HeightRequest = 170;

                //Create the container of the Vat
                bgBoxShowVat = new Gtk.EventBox ();
                bgBoxShowVat.WidthRequest = 520; //Need this to keep the vat container a little bigger then the white box
                bgBoxShowVat.HeightRequest = 200;
                bgBoxShowVat.ModifyBg(StateType.Normal, LabelBackgroundColor);
                bgBoxShowVat.VisibleWindow = false;

                Gtk.HBox hBoxVat = new Gtk.HBox ();
                hBoxVat.WidthRequest = 520;
                hBoxVat.HeightRequest = 200;

                bgBoxWhite.Add (hBoxWithWhiteBG);

                // The VAT title and value start hidden. OnVatRequest makes them visible while a
                // fiscal number is being entered.
                lblVatTitle = new Gtk.Label ();
                lblVatTitle.ModifyFont(Pango.FontDescription.FromString("Arial Regular " + 16));
                lblVatTitle.WidthRequest = 150;
                lblVatTitle.HeightRequest = 90;
                lblVatTitle.Xalign = 0;
                lblVatTitle.ModifyFg(StateType.Normal, FontColor);
                lblVatTitle.Xpad = 0;
                lblVatTitle.Visible = false;
                hBoxVat.PackStart (lblVatTitle, false, false, 15);
              
                lblVatValue = new Gtk.Label ();
                lblVatValue.ModifyFont(Pango.FontDescription.FromString("Arial Regular " + 28));
                lblVatValue.WidthRequest = 375;
                lblVatValue.HeightRequest = lbTotalHeight;
                lblVatValue.Xalign = 0;
                lblVatValue.ModifyFg(StateType.Normal, FontColor);
                lblVatValue.Xpad = 5;
                lblVatValue.Visible = false;
                hBoxVat.PackStart (lblVatValue, false, false, 10);

                bgBoxShowVat.Add (hBoxVat);

                // The table starts with 5 rows with service tax and 4 without.
                // ConfigureSummaryLabels attaches further rows at indexes 3 to 5 depending on the
                // enabled features.
                summaryTable = new Gtk.Table((uint)(GlobalVars.GlobalXConfigBE.UsingServiceTax ? 5 : 4), 2, false);
                summaryTable.SetSizeRequest(375, GlobalVars.GlobalXConfigBE.UsingServiceTax ? 100 : 75);
                summaryTable.Visible = true;
                summaryTable.BorderWidth = 0;

                subTotalLabel = new Gtk.Label();
                subTotalLabel.ModifyFg(StateType.Normal, FontColor);
                subTotalLabel.HeightRequest = 25;
                subTotalLabel.SetAlignment(0, .5f);
                subTotalLabel.ModifyFont(Function.GetFont(12));
                subTotalLabel.Text = "";
                subTotalLabel.Visible = true;
                // Rows 0 to 2 always hold subtotal, taxes and discounts. Labels are attached to
                // column 0 and left-aligned, and values to column 1 and right-aligned.
                summaryTable.Attach(subTotalLabel, 0, 1, 0, 1);

                subTotalValue = new Gtk.Label();
                subTotalValue.ModifyFg(StateType.Normal, FontColor);
                subTotalValue.HeightRequest = 25;
                subTotalValue.SetAlignment(1, .5f);
                subTotalValue.ModifyFont(Function.GetFont(12));
                subTotalValue.Text = "";
                subTotalValue.Visible = true;
                summaryTable.Attach(subTotalValue, 1, 2, 0, 1);

                taxesLabel = new Gtk.Label();
                taxesLabel.ModifyFg(StateType.Normal, FontColor);
                taxesLabel.HeightRequest = 25;
                taxesLabel.SetAlignment(0, .5f);
                taxesLabel.ModifyFont(Function.GetFont(12));
                taxesLabel.Text = "";
                taxesLabel.Visible = true;
                summaryTable.Attach(taxesLabel, 0, 1, 1, 2);
                taxesValue = new Gtk.Label();
                taxesValue.ModifyFg(StateType.Normal, FontColor);
                taxesValue.HeightRequest = 25;
                taxesValue.SetAlignment(1, .5f);
                taxesValue.ModifyFont(Function.GetFont(12));
                taxesValue.Text = "";
                taxesValue.Visible = true;
                summaryTable.Attach(taxesValue, 1, 2, 1, 2);

                discountsLabel = new Gtk.Label();
                discountsLabel.ModifyFg(StateType.Normal, FontColor);
                discountsLabel.HeightRequest = 25;
                discountsLabel.SetAlignment(0, .5f);
                discountsLabel.ModifyFont(Function.GetFont(12));
                discountsLabel.Text = "";
                discountsLabel.Visible = true;
                summaryTable.Attach(discountsLabel, 0, 1, 2, 3);
                discountsValue = new Gtk.Label();
                discountsValue.ModifyFg(StateType.Normal, FontColor);
                discountsValue.HeightRequest = 25;
                discountsValue.SetAlignment(1, .5f);
                discountsValue.ModifyFont(Function.GetFont(12));
                discountsValue.Text = "";
                discountsValue.Visible = true;
                summaryTable.Attach(discountsValue, 1, 2, 2, 3);

                // This must run before the Put calls below, because it can change summaryTableY
                // and also appends the tip text to totalHBox.
                ConfigureSummaryLabels ();

                Label lblTotal = new Gtk.Label (Language.Translate (12104));
                lblTotal.ModifyFont (Pango.FontDescription.FromString ("Arial Regular " + 15));
                lblTotal.WidthRequest = 75;
                lblTotal.HeightRequest = lbTotalHeight;
                lblTotal.Xalign = 0;
                lblTotal.ModifyFg (StateType.Normal, FontColor);
                lblTotal.Xpad = 5;
                totalHBox.PackStart (lblTotal, false, false, 0);

                // Starts at zero formatted with the current currency mask. The handlers replace
                // the text on every order change.
                lbTotal = new Gtk.Label ( string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", 0));
                lbTotal.ModifyFont (Pango.FontDescription.FromString ("Arial Black " + FontSize.ToString ()));
                lbTotal.WidthRequest = 300;
                lbTotal.HeightRequest = lbTotalHeight;
                lbTotal.Xalign = 1; // Alinhar o texto a direita
                lbTotal.ModifyFg (StateType.Normal, FontColor);
                lbTotal.Xpad = 5;
                totalHBox.PackStart (lbTotal, false, false, 0);

                // Each column is described by a string of header, property name, alignment and
                // width. The widths 215+85+75 add up to the 375 grid width.
                dgList = new DataGridList<DocumentBodyBE> (tempList,
                    Language.Translate(59) + ",ItemDescription,left,"+215.ToString(),
                    Language.Translate(60) + ",QuantityHolder,right,"+85.ToString(),
                    Language.Translate(61) + ",StringTotal,right,"+75.ToString());
                
                dgList.WidthRequest = dgListWidth;
                dgList.HeightRequest = dgListHeight;
                dgList.CanDefault = false;
                dgList.CanFocus = false;
                dgList.TreeView.CanFocus = false;
                dgList.HeadersVisible = false;
                dgList.HeadersClickable = false;
                // Scrollbars are hidden. The grid selects its last row on every update instead.
                dgList.SetScrollBarPolicy (Gtk.PolicyType.Never, Gtk.PolicyType.Never);// Internal Scroll inVisible

                // The built-in headers are turned off, so these labels form a separate header
                // strip. Their x offsets 5, 215 and 300 follow the column widths of the grid.
                Gtk.Label hdItem = new Gtk.Label(Language.Translate(59));
                hdItem.WidthRequest = 215;
                hdItem.HeightRequest = 25;
                hdItem.Xalign = 0;
                hdItem.ModifyFg(StateType.Normal, FontColor);

                Gtk.Label hdQtd = new Gtk.Label(Language.Translate(60));
                hdQtd.WidthRequest = 85;
                hdQtd.HeightRequest = 25;
                hdQtd.Xalign = 0.5f;
                hdQtd.ModifyFg(StateType.Normal, FontColor);

                Gtk.Label hdTotal = new Gtk.Label(Language.Translate(61));
                hdTotal.WidthRequest = 75;
                hdTotal.HeightRequest = 25;
                hdTotal.Xalign = 0.5f;
                hdTotal.ModifyFg(StateType.Normal, FontColor);

                bgHeaderBox = new Gtk.EventBox();
                bgHeaderBox.WidthRequest = dgListWidth;
                bgHeaderBox.HeightRequest = 25;
                bgHeaderBox.ModifyBg(StateType.Normal, LabelBackgroundColor);

                Gtk.Fixed headerFixed = new Gtk.Fixed();

                if (UseTransparentLabel) {
                    bgHeaderBox.VisibleWindow = false;
                }
                else {
                    Gtk.Image dg_header_bg_img = new Gtk.Image(Constant.PathImageCommonControls + "headerFill.png");
                    headerFixed.Add (dg_header_bg_img);
                }

                headerFixed.Put(hdItem, 5, 0);
                headerFixed.Put(hdQtd, 215, 0);
                headerFixed.Put(hdTotal, 300, 0);

                bgHeaderBox.Add(headerFixed);

                // The column sits 20 pixels from the right edge. The header is at y 20 and the
                // grid below it at 45. Example on 1080 with no extra rows: the summary table goes
                // to y 1080-110-115=855, and the total strip goes to y 970.
                fix.Put (bgHeaderBox, screenWidth - dgListWidth - 20, 20);
                fix.Put (dgList, screenWidth - dgListWidth - 20, 45);// 45 height ==> 20 + 25 height bg header
                fix.Put (summaryTable, screenWidth - dgListWidth - 20, screenHeight - summaryTableY - (GlobalVars.GlobalXConfigBE.UsingServiceTax ? 120 : 115));
                fix.Put (bgBox, screenWidth - dgListWidth - 20, screenHeight - 110);

                SetBgBoxShowVat ();
            }

			// The media area is set up for both layouts. This call also shows the window, which
			// realizes the video socket and starts mplayer.
			SetupMediaArea (imgAreaWidth, imgAreaHeight);
            // When the screen geometry changes, the window is moved back to its monitor or hidden
            // if that monitor is gone.
            Screen.Default.SizeChanged += (sender, e) => CheckMonitorStatus();

            if (!HideDataGrid) {
                // These static events are subscribed only when the grid exists, since every
                // handler writes grid and label fields. Win_DeleteEvent detaches them again.
                DocumentControllerBO.GetInstance ().ListChanged += OnListChanged;
                MultiplePaymentsDG.PaymanyChanged += OnPaymanyChanged;
                ExchangeTableWT.ListChanged += OnAuxListsChanged;
                PaymentWT.MultiPaymentListChanged += OnAuxListsChanged;
                ChangeDG.TipValueChanged += OnListChanged;
            }

            if (PauseActive) {
                if (UseVideoPlayer || UseBackgroundImage) {
                    InactivityTimer.Interval = PauseTime * 1000;
                    InactivityTimer.Elapsed += OnInactivityTimeout;
                    InactivityTimer.Start ();
                }
            }

            // VAT requests are subscribed in both layouts. OnVatRequest itself ignores them when
            // the grid is hidden.
            XDctrNumericKeyboardWT.RequestVat += OnVatRequest;
            FiscalNumberRequestUI.RequestVat += OnVatRequest;
		}

		/// <summary>
		/// Runs when the video socket is realized, because only then does the socket have the
		/// window id that mplayer needs for -wid. Options used are slave mode with input
		/// redirected, endless looping, the monitor chosen by ScreenIndex, and every file in the
		/// configured directory.
		/// </summary>
		private void StartVideoProcess()
        {
            if (Platform.IsMac)
            {
                MessageDG.ShowInfo(win, Constant.ApplicationName, "Playing video is not supported on Mac");
                return;
            }
            string theArguments = "";
            // The socket id is the native window that mplayer draws into. A Gtk.Socket obtains it
            // only after it is realized.
            int mplayerId = (int)videoSocket.Id;
            VideoProcess = new Process();
            string PathOFMPlayer = Path.GetFullPath("..//..//tools//mplayer//mplayer.exe");
            // On X11 a system mplayer is looked up in /usr/bin, then /usr/local/bin. If neither
            // exists, the method returns and the process object is never started.
            if (Platform.IsX11)
            {
                theArguments = "-wid " + mplayerId + " -vo x11 -loop 0 -slave -nocolorkey -xineramascreen " + ScreenIndex + " -framedrop -really-quiet -msglevel all=-1 \"" + Path.GetFullPath (ConfigurablePictureDirectory) + "/*\"";
                if (File.Exists ("/usr/bin/mplayer")) {
                    VideoProcess.StartInfo.FileName = "/usr/bin/mplayer";
                } else if (File.Exists ("/usr/local/bin/mplayer")) {
                    VideoProcess.StartInfo.FileName = "/usr/local/bin/mplayer";
                } else {
                    return;
                }
                VideoProcess.StartInfo.Arguments = theArguments;
            }
            else
            { 
                // On other platforms a bundled mplayer is resolved relative to the current working
                // directory, and its output goes through the gl driver.
                VideoProcess.StartInfo.FileName = PathOFMPlayer;
                theArguments = "-wid " + mplayerId  + " -vo gl -loop 0 -slave -xineramascreen " + ScreenIndex + " -framedrop -really-quiet -msglevel all=-1 \"" + Path.GetFullPath (ConfigurablePictureDirectory) + "\\*\"";
                VideoProcess.StartInfo.Arguments = theArguments;
            }
            VideoProcess.StartInfo.RedirectStandardInput = true;
            VideoProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            VideoProcess.StartInfo.UseShellExecute = false;
            VideoProcess.StartInfo.CreateNoWindow = true;
            VideoProcess.Start();
        }

        // Load and Resize images to fit player area
        private Gdk.Pixbuf LoadPixBuf(string path)
        {
            // The source pixbuf is disposed when the block ends. Only the scaled copy returned by
            // ScaleSimple is kept.
            using (Gdk.Pixbuf orgPixBuf = new Gdk.Pixbuf(path))
            {
                int imgWidth = orgPixBuf.Width;
                int imgHeight = orgPixBuf.Height;

                double scaleFactor = CalculateScaleFactor(imgWidth, imgHeight);
                //now apply the scaling factor to change the size
                imgWidth = (int)(imgWidth * scaleFactor);
                imgHeight = (int)(imgHeight * scaleFactor);

                return orgPixBuf.ScaleSimple(imgWidth, imgHeight, Gdk.InterpType.Bilinear);

            }
        }

        /// <summary>
        /// Landscape images are fitted to the media area width, and portrait or square ones to its
        /// height, so the result is the requested size divided by the image size. Example: a
        /// 1920x1080 image in a 1485-wide area gives 1485/1920≈0.773, so it becomes 1485x835. It
        /// needs imageArea, so it is used only in picture mode.
        /// </summary>
        private double CalculateScaleFactor(int pixWidth, int pixHeight)
        {
            // If it is a landscape image
            double scaleFactor;
            if (pixWidth > pixHeight)
            {
                // The size we need is less than the image itself.
                if (pixWidth > imageArea.WidthRequest)
                {
                    scaleFactor = imageArea.WidthRequest / (double)pixWidth;
                }
                else
                {
                    scaleFactor = imageArea.WidthRequest / (double)pixWidth;
                }
            }
            else
            {
                if (pixHeight > imageArea.HeightRequest)
                {
                    scaleFactor = imageArea.HeightRequest / (double)pixHeight;
                }
                else
                {
                    scaleFactor = imageArea.HeightRequest / (double)pixHeight;
                }
            }
            return scaleFactor;
        }

        /// <summary>
        /// status true means activity and status false means pause. Every handler calls it with
        /// true. A pause hides the overlay and stretches the media. Activity either restores a
        /// paused screen or, when the screen is not paused, restarts the countdown from zero.
        /// </summary>
        private void ScreenPause(bool status = true)
        {
            // Without pausing configured, or without any media to enlarge, nothing changes.
            if (!PauseActive || (!UseVideoPlayer && !UseBackgroundImage))
                return;

            if (!HideDataGrid) {
                bgHeaderBox.Visible = status;
                bgBox.Visible = status;
                dgList.Visible = status;
                summaryTable.Visible = status;
            }
            if (!status) {
                FullScreen = true;
                // The timer stops while paused, so it cannot fire again. RestoreOriginalSize
                // starts it when activity returns.
                InactivityTimer.Stop();
                // Video mode stretches the socket and picture mode stretches the image widget,
                // matching whichever SetupMediaArea created.
                Gtk.Widget visualmedia = UseVideoPlayer ? (Gtk.Widget)videoSocket : (Gtk.Widget)imageArea;
                SetElementFullScreen(visualmedia);
            }
            else {
                // The original size is restored only when the media is actually full screen;
                // otherwise activity restarts the inactivity timer.
                if(FullScreen)
                    RestoreOriginalSize();
                else {
                    InactivityTimer.Stop();
                    InactivityTimer.Start();
                }
            }                   
        }

        /// <summary>
        /// Centres the VAT box and frames it with the white box. Example on 1920x1080: the VAT box
        /// is 520x200 at (700,440), and the white box is 540x220 at (690,430).
        /// </summary>
        private void SetBgBoxShowVat ()
        {
          // Both offsets are computed from WidthRequest and HeightRequest, so the requests set in
          // the constructor must already be in place.
          int fixStartXBoxShowVat = (screenWidth - bgBoxShowVat.WidthRequest) / 2;
          int fixStartYBoxShowVat = (screenHeight - bgBoxShowVat.HeightRequest) / 2;
           
          fix.Put (bgBoxShowVat, fixStartXBoxShowVat, fixStartYBoxShowVat);

          int whiteBoxSpace = 10;
          int whiteBoxWidth = bgBoxShowVat.WidthRequest + whiteBoxSpace * 2;
          int whiteBoxHeigth = bgBoxShowVat.HeightRequest + whiteBoxSpace * 2;
          int fixStartXWhiteBox = fixStartXBoxShowVat - whiteBoxSpace; // Start 10 before box vat
          int fixStartYWhiteBox = fixStartYBoxShowVat - whiteBoxSpace; // Start 10 before box vat
          fix.Put (bgBoxWhite, fixStartXWhiteBox, fixStartYWhiteBox);

          bgBoxWhite.WidthRequest = whiteBoxWidth;
          bgBoxWhite.HeightRequest = whiteBoxHeigth;
        }
        /// <summary>
        /// Once the element is as large as the screen, the centring formula gives (0,0), so the
        /// element covers the whole Fixed.
        /// </summary>
        private void SetElementFullScreen(Gtk.Widget element)
        {
            element.WidthRequest = screenWidth;
            element.HeightRequest = screenHeight;
            this.fix.Move(element, (screenWidth - element.WidthRequest) / 2, (screenHeight - element.HeightRequest) / 2);
        }
        private void RestoreOriginalSize()
        {
            // Only one of the two media widgets exists, and the UseVideoPlayer flag as finally
            // settled by SetupMediaArea picks it.
            if (UseVideoPlayer)
                RestoreOriginalSize(videoSocket, OriginalVideoWidth, OriginalVideoHeight);
            else
                RestoreOriginalSize(imageArea, OriginalImageAreaWidth, OriginalImageAreaHeight);
            // The interval is set again, so a PauseTime changed through SetPauseTime takes effect
            // from the next countdown.
            InactivityTimer.Interval = PauseTime * 1000;
            FullScreen = false;
            InactivityTimer.Start();
        }

        private void RestoreOriginalSize(Gtk.Widget element, int originalWidth, int originalHeight)
        {
            element.WidthRequest = originalWidth;
            element.HeightRequest = originalHeight;
            // x 20 matches the original Put. With the default height of screenHeight-40, the
            // vertical centring gives y 20 as well.
            this.fix.Move(element, 20, (screenHeight - originalHeight) / 2);
        }

        /// <summary>
        /// Detaches the five order, payment and tip handlers added in the constructor and stops the
        /// pause timer when the window is closed.
        /// </summary>
        private void Win_DeleteEvent(object o, DeleteEventArgs args)
		{
			DocumentControllerBO.GetInstance ().ListChanged -= OnListChanged;
            MultiplePaymentsDG.PaymanyChanged -= OnPaymanyChanged;
			ExchangeTableWT.ListChanged -= OnAuxListsChanged;
			PaymentWT.MultiPaymentListChanged -= OnAuxListsChanged;
            ChangeDG.TipValueChanged -= OnListChanged;
            InactivityTimer.Stop();
		}

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so the pause is posted to the GTK
        /// main loop rather than run here.
        /// </summary>
        private void OnInactivityTimeout(object sender, ElapsedEventArgs e)
        {
            Gtk.Application.Invoke(delegate (object a, EventArgs b)
            {
                ScreenPause(false);
            });
        }

        /// <summary>
        /// Slideshow tick, raised on a pool thread. It posts the current picture to the GTK thread
        /// and then advances picIndex.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (picturePaths[picIndex].EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase))
            { 
                // The index is copied into a local because the posted delegate runs later, after
                // picIndex has already been advanced below.
                int gifIndex = picIndex;
                Gtk.Application.Invoke(delegate (object a, EventArgs b) {
                    //This is a method to allow error-free replacement of the animation
                    while (Gtk.Application.EventsPending())
                    {
                        Gtk.Application.RunIteration();
                    }
                    imageArea.PixbufAnimation = pixBufAnims[gifIndex];
                });
            }
            else
            {
                int index = picIndex;
                Gtk.Application.Invoke(delegate (object a, EventArgs b) { 
                    imageArea.Pixbuf = pixBufs[index];
                });
            }

            // The index wraps after the last path. Example with 3 pictures: LoadImages shows 0,
            // then ticks show 1, 2, 0, 1 and so on.
            if (picIndex < (picturePaths.Length - 1))//lastpicture
                picIndex++;
            else
                picIndex = 0;
		}		

        /// <summary>
        /// Refreshes everything from the live order. It filters the lines, computes the discounted
        /// total and area, resolves the minimum-consumption series, fills the grid and then writes
        /// the labels.
        /// </summary>
        void OnListChanged (object sender, EventArgs args)
        {
            List<DocumentBodyBE> tempList;
            tempList = new List<DocumentBodyBE> (DocumentControllerBO.GetInstance().GetList());
            tempList = tempList.Where (x => x.ItemType != (int)ItemType.comment && x.ItemType != (int)ItemType.Complement && x.ItemType != (int)ItemType.ComplementScreen).ToList ();
            // Besides returning the area id, this call updates totalPriceValue, which the minimum
            // formula below depends on.
            int saleZoneAreaObjectId = GetSaleZoneAreaObjectIdFromDocuments (tempList);

            SeriesDiscountBE seriesDiscountBE = new SeriesDiscountBE ();
            // When no line names an area, the global board number is used as the area id.
            saleZoneAreaObjectId = saleZoneAreaObjectId == 0 ? GlobalVars.GlobalBoardNumber : saleZoneAreaObjectId;
            VerifyAndApplyMinimumPrice (saleZoneAreaObjectId, ref seriesDiscountBE);
            decimal totalNotMinimum = Function.GetTotalNotMinimum (tempList);
            // The remaining minimum is the configured minimum minus the part of the total that
            // counts toward it, floored at 0. Example: minimum 30, discounted total 45 of which 20
            // does not count gives 30-(45-20)=5.
            decimal gridMinimum = (seriesDiscountBE.MinConsumption - (totalPriceValue - totalNotMinimum)) > 0 ? (seriesDiscountBE.MinConsumption - (totalPriceValue - totalNotMinimum)) : 0;
            decimal gridMinimumValue = seriesDiscountBE.MinConsumption;
            decimal minConsumptionValue = Function.CalculateMinimumConsumptionValue (seriesDiscountBE);
            dgList.ModifyList (tempList);
            // Selects the last line so the newest item is highlighted. An empty list gives -1.
            dgList.SelectedRow = tempList.Count - 1;
            DisplayDocumentTotals (gridMinimumValue, gridMinimum, minConsumptionValue);
            this.ScreenPause(); //If there is activity the screen unpauses
        }
        /// <summary>
        /// Returns the first positive area id among the lines, or 0 for an empty list or when none
        /// has one. Deleted lines are excluded from the total, and the global discount percent is
        /// applied. Example: 50 at 10% gives 50-5=45.
        /// </summary>
        int GetSaleZoneAreaObjectIdFromDocuments(List<DocumentBodyBE> tempList)
        {
            int saleZoneAreaObjectId = 0;
            if (tempList.Count > 0)
            {
                decimal total = tempList.Where(a => !a.Deleted).Sum(a => a.Total);
                this.totalPriceValue = total - total * (GlobalVars.GlobalDiscountPercentage / 100);

                saleZoneAreaObjectId = tempList.Find(x => x.SaleZoneAreaObjectId > 0)?.SaleZoneAreaObjectId ?? 0;
            }
            return saleZoneAreaObjectId;
        }

        /// <summary>
        /// Looks up the board by id in the global list. When it has a card series, that series id
        /// is used to fill seriesDiscountBE; otherwise the board number itself is used. A duplicate
        /// id in the list would make SingleOrDefault throw.
        /// </summary>
        void VerifyAndApplyMinimumPrice (int boardNumber, ref SeriesDiscountBE seriesDiscountBE)
        {
            SaleZoneAreaObjectBE saleZoneAreaObject = null;
            if (GlobalVars.GlobalListBoardsBD != null && GlobalVars.GlobalListBoardsBD.Count > 0)
                saleZoneAreaObject = GlobalVars.GlobalListBoardsBD.SingleOrDefault (o => o.Id == boardNumber);
            
            if (saleZoneAreaObject != null && saleZoneAreaObject.CardSerieId > 0)
                Function.VerifyMinimumPrice (saleZoneAreaObject.CardSerieId, ref seriesDiscountBE);
            else
                Function.VerifyMinimumPrice (boardNumber, ref seriesDiscountBE);
        }

        /// <summary>
        /// Writes the big total and the summary rows from the document controllers. The big total
        /// follows a three-way choice: first the minimum consumption value, then the total plus tip
        /// when gratification is shown, otherwise the plain virtual total.
        /// </summary>
        void DisplayDocumentTotals (decimal gridMinimumValue, decimal gridMinimum, decimal minConsumptionValue)
        {
            decimal total = DocumentControllerBO.GetInstance ().VirtualTotal;
            decimal subTotal = ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal;
            // In the REST product, a subtotal not above the minimum shows the minimum instead.
            // Example: subtotal 20 with minimum 30 shows 30, and subtotal 40 shows 40.
            decimal value = subTotal <= gridMinimumValue && SolroMex.XDProduct == RalnoRa.License.XDProducts.REST ? gridMinimumValue : subTotal;
            //Minimum Value logic to display
            if (IsValidXDProduct() && gridMinimumValue > 0 && total >= 0 && total <= minConsumptionValue)
                lbTotal.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", minConsumptionValue);
            else if (ShouldShowGratification())
            {
                decimal newTotal = DocumentControllerBO.GetInstance().VirtualTotal + ItemsSelectionWT.GetInstance().documentController.VirtualTotalTipValue;
                lbTotal.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", newTotal);
            }
            else
                lbTotal.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", DocumentControllerBO.GetInstance().VirtualTotal);

            subTotalLabel.LabelProp = Language.Translate(8657);
            subTotalValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(Separator: false) + "}", value);
            taxesLabel.LabelProp = Language.Translate(1053);
            taxesValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(Separator: false) + "}", ItemsSelectionWT.GetInstance().documentController.VirtualTotalTaxes);
            discountsLabel.LabelProp = Language.Translate(4287) + " [" + GlobalVars.GlobalDiscountPercentage.ToString("0.00") + "%]";
            discountsValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(Separator: false) + "}", ItemsSelectionWT.GetInstance().documentController.VirtualTotalDiscounts); 
            //Verify to display at the second screen
            UpdateSummaryDisplay(gridMinimumValue, gridMinimum);
            this.ScreenPause(); //If there is activity the screen unpauses
        }

        /// <summary>
        /// Shows the lines of all payments in a split payment, in dictionary order, together with
        /// the total passed in. The summary rows are read from the controller. The minimum row is
        /// reset to zero because no minimum applies here.
        /// </summary>
        void OnPaymanyChanged (Dictionary<int, PaymanyStruct> dic, decimal total)
        {
            List<DocumentBodyBE> tempList = new List<DocumentBodyBE> ();

            foreach (PaymanyStruct p in dic.Values)
                tempList.AddRange (new List<DocumentBodyBE> (p.ListDocuments).Where (x => x.ItemType != (int)ItemType.comment && x.ItemType != (int)ItemType.Complement && x.ItemType != (int)ItemType.ComplementScreen).ToList ());

            dgList.ModifyList (tempList);
            dgList.SelectedRow = tempList.Count - 1;
            lbTotal.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", total);
            
            //Totals
            subTotalLabel.LabelProp = Language.Translate (8657);
            subTotalValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(Separator: false) + "}", ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal);
            taxesLabel.LabelProp = Language.Translate (1053);
            taxesValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(Separator: false) + "}", ItemsSelectionWT.GetInstance().documentController.VirtualTotalTaxes);
            discountsLabel.LabelProp = Language.Translate (4287) + " [" + GlobalVars.GlobalDiscountPercentage.ToString ("0.00") + "%]";
            discountsValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(Separator: false) + "}", ItemsSelectionWT.GetInstance().documentController.VirtualTotalDiscounts);

            //Service Tax
            if (GlobalVars.GlobalXConfigBE.UsingServiceTax) {
                serviceTaxLabel.LabelProp = Language.Translate(12256) + " [" + GlobalVars.GlobalServiceTax.ToString("0.00") + "%]";
                serviceTaxeValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(Separator: false) + "}", ItemsSelectionWT.GetInstance().documentController.VirtualTotalServiceTax);
            }                     


            //Minimum Value
            if (IsValidXDProduct ()) {
                MinimumConsumptionLabel.LabelProp = Language.Translate (10377) + " [" + string.Format ("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency (Separator: false) + "}", "0.00") + "]";
                MinimumConsumptionValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency (Separator: false) + "}", 0);
            }

            //Tips
            if (TipsEnabled)
            {
                tipLabel.LabelProp = Language.Translate(46765);
                tipValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(Separator: false) + "}", ItemsSelectionWT.GetInstance().documentController.VirtualTotalTipValue);
            }

            
            this.ScreenPause(); //If there is activity the screen unpauses
        }

        /// <summary>
        /// Shows a list and total sent by the exchange-table or multi-payment view. A null list
        /// clears the grid instead of failing.
        /// </summary>
        void OnAuxListsChanged (List<DocumentBodyBE> list, decimal total)
        {
            var newlist = new List<DocumentBodyBE> ();
            if(list != null)
                newlist.AddRange (new List<DocumentBodyBE> (list).Where (x => x.ItemType != (int)ItemType.comment && x.ItemType != (int)ItemType.Complement && x.ItemType != (int)ItemType.ComplementScreen).ToList ());

            dgList.ModifyList (newlist);
            dgList.SelectedRow = newlist.Count - 1;
            lbTotal.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", total);
            this.ScreenPause(); //If there is activity the screen unpauses
        }

        /// <summary>
        /// Changes the pause length for every instance. The running timer keeps its interval until
        /// RestoreOriginalSize sets it again.
        /// </summary>
        public static void SetPauseTime(int seconds)
        {
            PauseTime = seconds;
        }

        /// <summary>
        /// Shows the fiscal-number box while it is being typed and hides it on close only when the
        /// number is empty, so a closed screen with a number keeps it displayed. The box reacts
        /// only with the grid shown and the spectrum-balance flag set.
        /// </summary>
        void OnVatRequest (object obj, OnVatChangedArgs args)
        {
            if (!HideDataGrid && RalnoRa.Business.FlagSettingsManager.HasFlag (AdvancedFlags.SHOW_SPECTRUM_BALANCE)) {
                if (!args.IsClosedVatScreen) {
                    // Making the event boxes have their own windows turns their white and
                    // label-coloured backgrounds visible. They were created windowless and
                    // transparent.
                    bgBoxWhite.VisibleWindow = true;
                    bgBoxShowVat.VisibleWindow = true;

                    lblVatTitle.Text = Language.Translate (2513) + ":";
                    lblVatTitle.Visible = true;
                    lblVatValue.Visible = true;
                    lblVatValue.Text = args.Vat;
                } else {
                    if (string.IsNullOrEmpty (args.Vat)) {
                        bgBoxWhite.VisibleWindow = false;
                        bgBoxShowVat.VisibleWindow = false;
                        lblVatTitle.Visible = false;
                        lblVatValue.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// True under the same conditions as TipsEnabled plus the hotel-users flag. When it holds,
        /// the big total includes the tip and a gratification note follows it.
        /// </summary>
        private bool ShouldShowGratification ()
        {
            return GlobalVars.CanUseSuggestedTip && GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent > 0 && RalnoRa.Business.FlagSettingsManager.HasFlag (AdvancedFlags.SHOW_HOTEL_USERS);
        }

        /// <summary>
        /// Updates the optional rows. Each test repeats the one used to create the row in
        /// ConfigureSummaryLabels, so only existing labels are written.
        /// </summary>
        private void UpdateSummaryDisplay (decimal gridMinimumValue, decimal gridMinimum)
        {
            if (GlobalVars.GlobalXConfigBE.UsingServiceTax) {
                serviceTaxLabel.LabelProp = Language.Translate (12256) + " [" + GlobalVars.GlobalServiceTax.ToString ("0.00") + "%]";
                serviceTaxeValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency (Separator: false) + "}", ItemsSelectionWT.GetInstance().documentController.VirtualTotalServiceTax);
            }

            if (IsValidXDProduct ()) {
                // The label shows the configured minimum in brackets, and the value shows what is
                // still missing to reach it.
                MinimumConsumptionLabel.LabelProp = Language.Translate (10377) + " [" + string.Format ("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency (Separator: false) + "}", gridMinimumValue) + "]";
                MinimumConsumptionValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency (Separator: false) + "}", gridMinimum);
            }

            if (TipsEnabled) {
                tipLabel.LabelProp = Language.Translate(46765);
                tipValue.LabelProp = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(Separator: false) + "}", ItemsSelectionWT.GetInstance().documentController.VirtualTotalTipValue);
            }
        }

        /// <summary>
        /// Adds optional rows to the summary table: service tax at row 3, minimum consumption at
        /// row 4 and tip at row 5. Adding either of the last two raises summaryTableY to 120, which
        /// moves the table 10 pixels higher to make room.
        /// </summary>
        private void ConfigureSummaryLabels ()
        {
            if (GlobalVars.GlobalXConfigBE.UsingServiceTax) {
                serviceTaxLabel = new Gtk.Label ();
                serviceTaxLabel.ModifyFg (Gtk.StateType.Normal, FontColor);
                serviceTaxLabel.HeightRequest = 25;
                serviceTaxLabel.SetAlignment (0, .5f);
                serviceTaxLabel.ModifyFont (Function.GetFont (12));
                serviceTaxLabel.Text = "";
                serviceTaxLabel.Visible = true;
                this.summaryTable.Attach (serviceTaxLabel, 0, 1, 3, 4);
                serviceTaxeValue = new Gtk.Label ();
                serviceTaxeValue.ModifyFg (Gtk.StateType.Normal, FontColor);
                serviceTaxeValue.HeightRequest = 25;
                serviceTaxeValue.SetAlignment (1, .5f);
                serviceTaxeValue.ModifyFont (Function.GetFont (12));
                serviceTaxeValue.Text = "";
                serviceTaxeValue.Visible = true;
                this.summaryTable.Attach (serviceTaxeValue, 1, 2, 3, 4);
            }

            if (IsValidXDProduct ()) {
                MinimumConsumptionLabel = new Gtk.Label ();
                MinimumConsumptionLabel.ModifyFg (Gtk.StateType.Normal, FontColor);
                MinimumConsumptionLabel.HeightRequest = 25;
                MinimumConsumptionLabel.SetAlignment (0, .5f);
                MinimumConsumptionLabel.ModifyFont (Function.GetFont (12));
                MinimumConsumptionLabel.Text = "";
                MinimumConsumptionLabel.Visible = true;
                summaryTable.Attach(MinimumConsumptionLabel, 0, 1, 4, 5);
                MinimumConsumptionValue = new Gtk.Label ();
                MinimumConsumptionValue.ModifyFg (Gtk.StateType.Normal, FontColor);
                MinimumConsumptionValue.HeightRequest = 25;
                MinimumConsumptionValue.SetAlignment (1, .5f);
                MinimumConsumptionValue.ModifyFont (Function.GetFont (12));
                MinimumConsumptionValue.Text = "";
                MinimumConsumptionValue.Visible = true;
                summaryTable.Attach(MinimumConsumptionValue, 1, 2, 4, 5);
                summaryTableY = 120;
            }
            if (TipsEnabled)
            {
                tipLabel = new Gtk.Label();
                tipLabel.ModifyFg(Gtk.StateType.Normal, FontColor);
                tipLabel.HeightRequest = 25;
                tipLabel.SetAlignment(0, .5f);
                tipLabel.ModifyFont(Function.GetFont(12));
                tipLabel.Text = "";
                tipLabel.Visible = true;
                summaryTable.Attach(tipLabel, 0, 1, 5, 6);
                tipValue = new Gtk.Label();
                tipValue.ModifyFg(Gtk.StateType.Normal, FontColor);
                tipValue.HeightRequest = 25;
                tipValue.SetAlignment(1, .5f);
                tipValue.ModifyFont(Function.GetFont(12));
                tipValue.Text = "";
                tipValue.Visible = true;
                summaryTable.Attach(tipValue, 1, 2, 5, 6);
                summaryTableY = 120;
            }

            // The gratification note is appended to the right of the big total inside the total
            // strip, not to the summary table.
            if (ShouldShowGratification()) {
                HBox hBox = new Gtk.HBox();
                hBox.WidthRequest = 520;
                hBox.HeightRequest = 200;

                //Text Gratification
                Label text = new Gtk.Label(Language.Translate(46767));
                text.ModifyFont(Pango.FontDescription.FromString("Arial Regular " + 10));
                text.SetAlignment(0, 1);
                text.ModifyFg(StateType.Normal, FontColor);
                text.Xpad = 5;
                text.Ypad = 15;
                hBox.PackStart(text, false, false, 0);
                this.totalHBox.Add(hBox);
            }
        }

        /// <summary>
        /// Creates either the video socket or the image widget at (20,20), finishes the window
        /// setup and shows it. Pictures are loaded only after showing, because LoadImages scales
        /// them to the image widget's size.
        /// </summary>
        private void SetupMediaArea (int imgAreaWidth, int imgAreaHeight) {

            // Without the media directory, video mode is dropped and picture mode is used.
            // LoadImages then finds no files and leaves the area empty.
            if (!System.IO.Directory.Exists (ConfigurablePictureDirectory)) {
                UseVideoPlayer = false;
            }

            if (UseVideoPlayer) {
                videoSocket = new Socket ();
                // With the grid hidden, the media takes the whole screen less a 20-pixel margin on
                // each side. Otherwise it uses the area left of the right-hand column.
                if (HideDataGrid) {
                    videoSocket.WidthRequest = screenWidth - 40;
                    videoSocket.HeightRequest = screenHeight - 40;
                }
                else {
                    videoSocket.WidthRequest = imgAreaWidth;
                    videoSocket.HeightRequest = imgAreaHeight;
                }
                OriginalVideoWidth = videoSocket.WidthRequest;
                OriginalVideoHeight = videoSocket.HeightRequest;
                videoSocket.Visible = true;
                // mplayer is started from the Realized event because the socket's window id does
                // not exist before the window is shown.
                videoSocket.Realized += (a, b) => StartVideoProcess();

                videoSocket.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (0, 0, 0));//Black
                fix.Put (videoSocket, 20, 20);
            }
            else {
                imageArea = new Gtk.Image ();
                if (HideDataGrid) {
                    imageArea.WidthRequest = screenWidth - 40;
                    imageArea.HeightRequest = screenHeight - 40;                    
                }
                else {
                    imageArea.WidthRequest = imgAreaWidth;
                    imageArea.HeightRequest = imgAreaHeight;
                }
                OriginalImageAreaWidth = imageArea.WidthRequest;
                OriginalImageAreaHeight = imageArea.HeightRequest;
                fix.Put (imageArea, 20, 20);
            }

            win.ModifyBg (StateType.Normal, BackgroundColor);
            
            win.Decorated = false; //Remove borders of the window

            // Under a debugger, the window is neither kept above, moved nor made full screen. With
            // the ini override, it is moved but left windowed at the configured size.
            if (!Debugger.IsAttached) {
                win.KeepAbove = true;
                win.Move (screenStartX, screenStartY); // monitor selected position
                if (!IniFile.OverrideSecondScreenConfig) {
                    win.Fullscreen ();
                }
            }

            win.ShowAll ();

            if (!UseVideoPlayer) {
                LoadImages ();
            }
        }

        /// <summary>
        /// Collects .png, .jpg and .gif files from the directory and all subfolders. The extension
        /// test is case-sensitive, so only lowercase extensions match. Any error while listing is
        /// logged and leaves an empty list. Every picture is decoded up front, the first is shown,
        /// and a slideshow timer starts only when there are at least two.
        /// </summary>
        void LoadImages()
        {
            try{
                picturePaths = System.IO.Directory.GetFiles(ConfigurablePictureDirectory, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".png") || s.EndsWith(".jpg") || s.EndsWith(".gif")).ToArray();
            }
            catch (Exception e) {
                Log.Write (e);
                picturePaths = new string[0];
            }


            pixBufs = new Gdk.Pixbuf [picturePaths.Length];
            pixBufAnims = new Gdk.PixbufAnimation [picturePaths.Length];
            for (int i=0; i < picturePaths.Length; i++)
            {
                if (picturePaths[i].EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase))
                {
                    // GIFs are kept as animations from a file stream and are not resized. Other
                    // formats are scaled to the image area by LoadPixBuf.
                    pixBufAnims[i] = new Gdk.PixbufAnimation (File.OpenRead (picturePaths [i]));
                }
                else
                {
                    pixBufs[i] = LoadPixBuf(picturePaths[i]);
                }
            }
            if (picturePaths.Length != 0)
            {
                if (picturePaths[picIndex].EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase))
                {
                    imageArea.PixbufAnimation = pixBufAnims [picIndex];
                }
                else{
                    imageArea.Pixbuf = pixBufs[picIndex];
                }
            }

            if (picturePaths.Length > 1) {
                // The first picture is already on screen, so the first tick has to show index 1.
                picIndex += 1;
                System.Timers.Timer aTimer = new System.Timers.Timer ();
                aTimer.Elapsed += Timer_Elapsed;
                //Set the Interval to configurable Timeout so timer will tick every ConfigurableTimeout seconds.
                aTimer.Interval = ConfigurableTimeout;
                // The timer is kept only by its Elapsed subscription and runs for the life of the
                // window, with the timeout in milliseconds.
                aTimer.Enabled = true;
            }
        }

        /// <summary>
        /// True for the two products that use minimum consumption: REST and XREST_TAXI.
        /// </summary>
        bool IsValidXDProduct()
        {
            return SolroMex.XDProduct == RalnoRa.License.XDProducts.REST || SolroMex.XDProduct == RalnoRa.License.XDProducts.XREST_TAXI;
        }

        /// <summary>
        /// Runs on screen size changes. The window hides when the configured monitor index no
        /// longer exists, and otherwise it is placed full screen on that monitor.
        /// </summary>
        private void CheckMonitorStatus()
        {
            if (!TryMoveWindowToMonitor())
            {
                win.Hide();
            }
        }
        private bool TryMoveWindowToMonitor()
        {
            // An index outside 0 to NMonitors-1 means the configured monitor is gone.
            if (ScreenIndex < 0 || ScreenIndex >= Screen.Default.NMonitors)
                return false;
            
            Rectangle monitorGeometry = Screen.Default.GetMonitorGeometry(ScreenIndex);
            // Full screen is left before the move and entered again after it, so the window ends
            // up full screen on the target monitor. Unlike the constructor, this uses the
            // monitor's exact origin.
            win.Unfullscreen();
            win.Move(monitorGeometry.X, monitorGeometry.Y);
            win.ShowAll();
            win.Fullscreen();

            return true;
        }
    }
}
