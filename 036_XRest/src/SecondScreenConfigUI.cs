/*
 * Builds a modal settings dialog for the second-screen display, with a General tab and a Design
 * tab. General covers enabling it, choosing a monitor, the directory or video option, a timeout
 * and the pause screen; Design covers colours, the background picture, font size and the grid
 * check. The constructor creates and wires all widgets, fills them from the stored
 * SecondScreenConfig through LoadConfig, shows them, then runs each toggle handler once so
 * dependent rows start with matching sensitivity. Saving reads every widget back into a fresh
 * config, stores it through ConfigProvider, passes the pause time to SecondScreenUI and closes the
 * window. All entry fields share one keyboard button, which ActivateKeyboard enables and points at
 * the focused field, and which OpenKeyboard then acts on.
 */
using Gtk;
using System;
using System.Timers;
using static XRest.SkinUtilsUI;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// A Gtk Window used as a dialog. Every widget is created in the constructor and kept in a
    /// field so that LoadConfig, SaveButton_Clicked and the toggle handlers can read and change it
    /// later.
    /// </summary>
    public class SecondScreenConfigUI : Window
    {
        /// <summary>
        /// Last input widget that gained focus while being an EntryXD, TextView or FormatedEntryWT;
        /// ActivateKeyboard sets it and OpenKeyboard reads it. It is not cleared when focus moves
        /// elsewhere, so it keeps pointing at the last such field.
        /// </summary>
        private object currentFocusedObject;

        /// <summary>
        /// Root container sized to the scaled 540 by 425 area; mainVBox is placed at its origin
        /// with the same size.
        /// </summary>
        private Fixed fix;

        private NotebookXD nbMain;

        private VBox generalVBox, designVBox,
            mainVBox;

        private HBox screenHBox, pictureHBox,
            timeoutHBox, videoHBox, buttonHBox,
            pauseScreenHBox ;

        private CheckButton activeCheck, pauseCheck;

        private Label imagesLabel,
            screenLabel, directoryLabel,
            timeoutLabel, pauseLabel;

        private ComboBoxXD screenCombo;

        private EntryXD directoryEntry, timeoutEntry,
            pauseEntry;

        private CheckButton videoCheck;

        private Label lbBgColor;

        private ColorButton btBgColor;

        private HBox hBgColor;

        private CheckButton ckUseBgPicture;

        private HBox hUseBgPicture;

        private Label lbBackPath;

        private EntryXD txBackPath;

        private XDctrButtonWT btBackPath;

        private HBox hBackPath;

        private Label lbFontColor;

        private ColorButton btFontColor;

        private HBox hFontColor;

        private Label lbFontSize;

        private EntryXD txFontSize;

        private HBox hFontSize;

        private Label lbTotalColor;

        private CheckButton ckTransparentTotal;

        private ColorButton btTotalColor;

        private HBox hTotalColor;

        private CheckButton ckHideGrid;

        private HBox hHideGrid;

        private XDctrButtonWT testButton, directoryButton, saveButton, exitButton,
            buttonKeyboard;
            
        /// <summary>
        /// Takes the window that owns the dialog. The dialog is undecorated, kept centred, modal
        /// over the parent and hinted as a dialog to the window manager.
        /// </summary>
        public SecondScreenConfigUI(Window parent): base(WindowType.Toplevel)
        {
            Decorated = false;

            WindowPosition = WindowPosition.CenterAlways;
            TransientFor = parent;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            fix = new Fixed();
            // Heights pass through scaleHeight and widths through scale, and the same scaled pair
            // goes to the background helper so the painted area matches the container.
            fix.HeightRequest = ViewUtils.scaleHeight(425);
            fix.WidthRequest = ViewUtils.scale(540);
            Background.SetFixedBackgroundColor(fix, ViewUtils.scale(540), ViewUtils.scaleHeight(425));
            Add((Widget)fix);

            mainVBox = new VBox();
            mainVBox.WidthRequest = ViewUtils.scale(540);
            mainVBox.HeightRequest = ViewUtils.scaleHeight(425);
            mainVBox.BorderWidth = (uint)ViewUtils.scale(15);
            fix.Put(mainVBox, 0, 0);

            // The three bottom buttons share one row. Keyboard is packed at the start, while save
            // and quit are packed from the end, so save ends up rightmost with quit just left of
            // it.
            saveButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Confirm);
            saveButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(SaveButton_Clicked);

            exitButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Quit);
            exitButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(ExitButton_Clicked);

            buttonKeyboard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
            buttonKeyboard.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);


            buttonHBox = new HBox();
            buttonHBox.PackStart(buttonKeyboard, false, false, 10);
            buttonHBox.PackEnd(saveButton, false, false, 0);
            buttonHBox.PackEnd(exitButton, false, false, 10);

            activeCheck = new CheckButton(Language.Translate(20440));
            activeCheck.Active = false;
            activeCheck.HeightRequest = ViewUtils.scaleHeight(30);
            // The CheckButton's first child is its caption label; casting it lets the shared font
            // helper style the caption like the other labels.
            Font.SetLabelFont((Label)activeCheck.Children[0]);
            activeCheck.BorderWidth = 5;

            screenLabel = new Label(Language.Translate(4051) + ": ");
            Font.SetLabelFont(screenLabel);
            screenLabel.HeightRequest = ViewUtils.scaleHeight(30);

            // Creates one option per monitor, using the zero-based monitor index as its text, so
            // the selected text and the combo's Active index are the same number; with two
            // monitors the options are "0" and "1".
            Int32 totalMonitor = Gdk.Screen.Default.NMonitors;
            String[] screenOptions = new String[totalMonitor];
            for (int i = 0; i < totalMonitor; i++)
            {
                screenOptions[i] = i.ToString();
            }

            screenCombo = new ComboBoxXD(screenOptions);
            // Monitor 0 is the fallback selection; LoadConfig only overrides it when the stored
            // screen index is within the current monitor count.
            screenCombo.Active = 0;
            screenCombo.HasEntry = false; 
            screenCombo.WidthRequest = ViewUtils.scale(120);
            screenCombo.HeightRequest = ViewUtils.scaleHeight(30);

            testButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Test);
            testButton.Text = Language.Translate(30301);
            testButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(TestButton_Clicked);
            testButton.HeightRequest = ViewUtils.scaleHeight(30);

            screenHBox = new HBox();
            screenHBox.PackStart(screenLabel, false, false, 5);
            screenHBox.PackStart(screenCombo, false, false, 5);
            screenHBox.PackStart(testButton, false, false, 0);
            screenHBox.BorderWidth = 5;

            imagesLabel = new Label(Language.Translate(14496));
            Font.SetLabelFont(imagesLabel, true, Font.FontSize.H2);
            imagesLabel.Xalign = 0f;
            imagesLabel.Yalign = 1f;
            imagesLabel.SetPadding(5, 0);

            videoCheck = new CheckButton(Language.Translate(20526));
            videoCheck.Active = false;
            videoCheck.HeightRequest = ViewUtils.scaleHeight(30);
            // Subscribed before LoadConfig runs, so loading a checked value also fires this
            // handler.
            videoCheck.Toggled += CkUseVideo_Toggled;
            Font.SetLabelFont((Label)videoCheck.Children[0]);

            videoHBox = new HBox();
            videoHBox.PackStart(videoCheck, false, false, 0);
            videoHBox.BorderWidth = 5;

            directoryLabel = new Label(Language.Translate(20528));
            Font.SetLabelFont(directoryLabel);
            directoryLabel.WidthRequest = ViewUtils.scale(175);
            directoryLabel.HeightRequest = ViewUtils.scaleHeight(30);
            directoryLabel.Xalign = 0f;

            directoryEntry = new EntryXD();
            directoryEntry.HeightRequest = ViewUtils.scaleHeight(30);
            // Every text entry in the dialog routes its focus through ActivateKeyboard, so the
            // keyboard button knows which field to fill.
            directoryEntry.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);

            directoryButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Directory);
            directoryButton.HeightRequest = ViewUtils.scaleHeight(30);
            directoryButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(DirectoryButton_Clicked);

            pictureHBox = new HBox();
            pictureHBox.PackStart(directoryLabel, false, false, 5);
            pictureHBox.PackStart(directoryEntry, false, false, 5);
            pictureHBox.PackStart(directoryButton, false, false, 0);
            pictureHBox.BorderWidth = 5;

            timeoutLabel = new Label(Language.Translate(14505));
            Font.SetLabelFont(timeoutLabel);
            timeoutLabel.WidthRequest = ViewUtils.scale(175);
            timeoutLabel.HeightRequest = ViewUtils.scaleHeight(30);
            timeoutLabel.Xalign = 0f;

            timeoutEntry = new EntryXD();
            // Integer format marks the field as numeric, and OpenKeyboard uses this to pick the
            // numeric keypad instead of the full keyboard. The "5" is only shown until LoadConfig
            // writes the stored timeout.
            timeoutEntry.Format = EntryXD.FormatType.Integer;
            timeoutEntry.Text = "5";
            timeoutEntry.HeightRequest = ViewUtils.scaleHeight(30);
            timeoutEntry.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);

            timeoutHBox = new HBox();
            timeoutHBox.PackStart(timeoutLabel, false, false, 5);
            timeoutHBox.PackStart(timeoutEntry, false, false, 5);
            timeoutHBox.BorderWidth = 5;


            pauseLabel = new Label(Language.Translate(46673));
            Font.SetLabelFont(pauseLabel);
            pauseLabel.WidthRequest = ViewUtils.scale(175);
            pauseLabel.HeightRequest = ViewUtils.scaleHeight(30);
            pauseLabel.Xalign = 0f;
            pauseLabel.Ellipsize = Pango.EllipsizeMode.End;

            pauseEntry = new EntryXD();
            pauseEntry.Format = EntryXD.FormatType.Integer;
            // As with the timeout, this "20" is replaced by the stored pause time in LoadConfig.
            pauseEntry.Text = "20";
            pauseEntry.HeightRequest = ViewUtils.scaleHeight(30);
            pauseEntry.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);



            pauseCheck = new CheckButton(Language.Translate(46672));
            pauseCheck.Active = false;
            pauseCheck.HeightRequest = ViewUtils.scaleHeight(30);
            Font.SetLabelFont((Label)pauseCheck.Children[0]);
            // Toggling this check enables or disables the pause-time row below through
            // CkUsePause_Toggled.
            pauseCheck.Toggled += CkUsePause_Toggled;
            pauseCheck.BorderWidth = 5;


            pauseScreenHBox = new HBox();
            pauseScreenHBox.PackStart(pauseLabel, false, false, 5);
            pauseScreenHBox.PackStart(pauseEntry, false, false, 5);
            pauseScreenHBox.BorderWidth = 5;

            generalVBox = new VBox();
            generalVBox.PackStart(activeCheck, false, false, 0);
            generalVBox.PackStart(screenHBox, false, false, 0);
            // Empty Fixed of scaled height 30 that only adds vertical space between the screen row
            // and the images section.
            Fixed fixt = new Fixed();
            fixt.HeightRequest = ViewUtils.scaleHeight(30);
            generalVBox.PackStart(fixt, false, false, 0);
            generalVBox.PackStart(imagesLabel, false, false, 0);
            generalVBox.PackStart(videoHBox, false, false, 0);
            generalVBox.PackStart(pictureHBox, false, false, 0);
            generalVBox.PackStart(timeoutHBox, false, false, 0);
            generalVBox.PackStart(pauseCheck, false, false, 0);
            generalVBox.PackStart(pauseScreenHBox, false, false, 0);


            lbBgColor = new Label(Language.Translate(14499));
            Font.SetLabelFont(lbBgColor);
            lbBgColor.WidthRequest = ViewUtils.scale(175);
            lbBgColor.HeightRequest = ViewUtils.scaleHeight(30);
            lbBgColor.Xalign = 0f;

            btBgColor = new ColorButton();

            hBgColor = new HBox();
            hBgColor.PackStart(lbBgColor, false, false, 5);
            hBgColor.PackStart(btBgColor, false, false, 5);
            hBgColor.BorderWidth = 5;

            ckUseBgPicture = new CheckButton(Language.Translate(20518));
            ckUseBgPicture.Toggled += new EventHandler(CkUseBgPicture_Toggled);
            Font.SetLabelFont((Label)ckUseBgPicture.Children[0]);

            hUseBgPicture = new HBox();
            hUseBgPicture.PackStart(ckUseBgPicture, false, false, 5);
            hUseBgPicture.BorderWidth = 5;

            lbBackPath = new Label(Language.Translate(20517) + ":");
            Font.SetLabelFont(lbBackPath);
            lbBackPath.WidthRequest = ViewUtils.scale(175);
            lbBackPath.HeightRequest = ViewUtils.scaleHeight(30);
            lbBackPath.Xalign = 0f;

            txBackPath = new EntryXD();
            txBackPath.HeightRequest = ViewUtils.scaleHeight(30);
            txBackPath.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);

            // Same directory-style button as the picture folder, but its handler opens a file
            // chooser for a single image rather than a folder.
            btBackPath = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Directory);
            btBackPath.HeightRequest = ViewUtils.scaleHeight(30);
            btBackPath.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtBackPath_Clicked);

            hBackPath = new HBox();
            hBackPath.PackStart(lbBackPath, false, false, 5);
            hBackPath.PackStart(txBackPath, false, false, 5);
            hBackPath.PackStart(btBackPath, false, false, 5);
            hBackPath.BorderWidth = 5;

            lbFontColor = new Label(Language.Translate(14497));
            Font.SetLabelFont(lbFontColor);
            lbFontColor.WidthRequest = ViewUtils.scale(175);
            lbFontColor.HeightRequest = ViewUtils.scaleHeight(30);
            lbFontColor.Xalign = 0f;

            btFontColor = new ColorButton();

            hFontColor = new HBox();
            hFontColor.PackStart(lbFontColor, false, false, 5);
            hFontColor.PackStart(btFontColor, false, false, 5);
            hFontColor.BorderWidth = 5;

            lbFontSize = new Label(Language.Translate(20516) + ":");
            Font.SetLabelFont(lbFontSize);
            lbFontSize.WidthRequest = ViewUtils.scale(175);
            lbFontSize.HeightRequest = ViewUtils.scaleHeight(30);
            lbFontSize.Xalign = 0f;

            txFontSize = new EntryXD();
            txFontSize.Format = EntryXD.FormatType.Integer;
            txFontSize.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);

            hFontSize = new HBox();
            hFontSize.PackStart(lbFontSize, false, false, 5);
            hFontSize.PackStart(txFontSize, false, false, 5);
            hFontSize.BorderWidth = 5;

            lbTotalColor = new Label(Language.Translate(20515) + ":");
            Font.SetLabelFont(lbTotalColor);
            lbTotalColor.WidthRequest = ViewUtils.scale(175);
            lbTotalColor.HeightRequest = ViewUtils.scaleHeight(30);
            lbTotalColor.Xalign = 0f;

            btTotalColor = new ColorButton();

            ckTransparentTotal = new CheckButton(Language.Translate(20514));
            ckTransparentTotal.Toggled += new EventHandler(CkTransparentTotal_Toggled);
            Font.SetLabelFont((Label)ckTransparentTotal.Children[0]);

            hTotalColor = new HBox();
            hTotalColor.PackStart(lbTotalColor, false, false, 5);
            hTotalColor.PackStart(btTotalColor, false, false, 5);
            // The transparency check sits in the same row as the colour it governs;
            // CkTransparentTotal_Toggled greys out btTotalColor while it is checked.
            hTotalColor.PackStart(ckTransparentTotal, false, false, 5);
            hTotalColor.BorderWidth = 5;

            ckHideGrid = new CheckButton(Language.Translate(20527));
            Font.SetLabelFont((Label)ckHideGrid.Children[0]);

            hHideGrid = new HBox();
            hHideGrid.PackStart(ckHideGrid, false, false, 5);
            hHideGrid.BorderWidth = 5;

            designVBox = new VBox();
            designVBox.PackStart(hBgColor, false, false, 0);
            designVBox.PackStart(hUseBgPicture, false, false, 0);
            designVBox.PackStart(hBackPath, false, false, 0);
            designVBox.PackStart(hFontColor, false, false, 0);
            designVBox.PackStart(hFontSize, false, false, 0);
            designVBox.PackStart(hTotalColor, false, false, 0);
            designVBox.PackStart(hHideGrid, false, false, 0);


            nbMain = new NotebookXD();
            nbMain.BackgroundColor = LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;

            // General becomes the first page and Design the second; each tab holds one of the
            // VBoxes built above.
            nbMain.AddNewTab(Language.Translate(917), null, generalVBox);
            nbMain.AddNewTab(Language.Translate(20519), null, designVBox);


            // The notebook expands to fill the remaining height, while the button row keeps its
            // natural height at the bottom.
            mainVBox.PackStart(nbMain, true, true, 5);
            mainVBox.PackStart(buttonHBox, false, true, 0);

            // Loading must come after every widget exists and every handler is attached, because
            // it writes straight into those widgets.
            LoadConfig();

            ShowAll();

            // Each toggle handler runs once by hand because GTK only raises Toggled when Active
            // actually changes. A check that loads as unchecked, its starting state, would
            // otherwise leave its dependent widgets at their default sensitivity. For example,
            // with pause disabled in the config, only this call makes the pause-time row
            // insensitive.
            CkUseBgPicture_Toggled(null, new EventArgs());
            CkTransparentTotal_Toggled(null, new EventArgs());
            CkUseVideo_Toggled(null, new EventArgs());
            CkUsePause_Toggled(null, new EventArgs());
        }

        /// <summary>
        /// Disables the label colour picker while transparency is checked and re-enables it when
        /// unchecked. The picker keeps its colour, and SaveButton_Clicked stores that colour either
        /// way.
        /// </summary>
        void CkTransparentTotal_Toggled(object sender, EventArgs e)
        {
            if (ckTransparentTotal.Active)
            {
                btTotalColor.Sensitive = false;
            }
            else
            {
                btTotalColor.Sensitive = true;
            }
        }
        /// <summary>
        /// The timeout row is editable only while the video option is off, so the two are never
        /// editable together; the timeout value is still saved regardless.
        /// </summary>
        void CkUseVideo_Toggled(object sender, EventArgs e)
        {
            if (videoCheck.Active)
            {
                timeoutHBox.Sensitive = false;
            }
            else
            {
                timeoutHBox.Sensitive = true;
            }
        }

        /// <summary>
        /// The opposite of the video rule: the pause-time row is editable only while the pause
        /// check is on.
        /// </summary>
        void CkUsePause_Toggled(object sender, EventArgs e)
        {
            if (pauseCheck.Active)
            {
                pauseScreenHBox.Sensitive = true;
            }
            else
            {
                pauseScreenHBox.Sensitive = false;
            }
        }

        /// <summary>
        /// Enables the label, path entry and browse button of the background picture row as a
        /// group, so a path can only be typed or picked while the picture option is checked.
        /// </summary>
        void CkUseBgPicture_Toggled(object sender, EventArgs e)
        {
            if (ckUseBgPicture.Active)
            {
                lbBackPath.Sensitive = true;
                txBackPath.Sensitive = true;
                btBackPath.Sensitive = true;
            }
            else
            {
                lbBackPath.Sensitive = false;
                txBackPath.Sensitive = false;
                btBackPath.Sensitive = false;
            }
        }

        /// <summary>
        /// Opens a modal file chooser limited to png, bmp, gif and jpg patterns and writes the
        /// chosen path into txBackPath. Run blocks until a response arrives, and the dialog is
        /// destroyed on both branches, so accepting, cancelling and closing all release it.
        /// </summary>
        void BtBackPath_Clicked(XDctrButtonWT button)
        {
            FileChooserDialog file = new FileChooserDialog(Language.Translate(10102), this, Gtk.FileChooserAction.Open,
                                                           new object[] {
					                                        Language.Translate(21), Gtk.ResponseType.Cancel,
					                                        Language.Translate(35), Gtk.ResponseType.Accept });

            file.Filter = new FileFilter();
            file.Filter.AddPattern("*.png");
            file.Filter.AddPattern("*.bmp");
            file.Filter.AddPattern("*.gif");
            file.Filter.AddPattern("*.jpg");

            if (file.Run() == (int)ResponseType.Accept)
            {
                txBackPath.Text = file.Filename;
                file.Destroy();
            }
            else
            {
                file.Destroy();
            }
        }

        /// <summary>
        /// Same flow as BtBackPath_Clicked, but in folder-selection mode and without filters; the
        /// chosen folder path goes into directoryEntry.
        /// </summary>
        void DirectoryButton_Clicked(XDctrButtonWT button)
        {
            FileChooserDialog folder = new FileChooserDialog(Language.Translate(10102), this, Gtk.FileChooserAction.SelectFolder,
                                                             new object[] {
					                                        Language.Translate(21), Gtk.ResponseType.Cancel,
					                                        Language.Translate(35), Gtk.ResponseType.Accept });

            if (folder.Run() == (int)ResponseType.Accept)
            {
                directoryEntry.Text = folder.Filename;
                folder.Destroy();
            }
            else
            {
                folder.Destroy();
            }
        }

        /// <summary>
        /// Reads the stored config into the widgets. ConfigProvider fills a fresh
        /// SecondScreenConfig only if a config exists, so with nothing stored the widgets show that
        /// object's initial values.
        /// </summary>
        void LoadConfig()
        {
            RalnoRa.Data.ConfigProvider cp = new ConfigProvider();
            RalnoRa.Entities.SecondScreenConfig xmlconf = new RalnoRa.Entities.SecondScreenConfig();

            if (cp.ConfigExists(xmlconf))
            {
                cp.Get(xmlconf);
            }

            activeCheck.Active = xmlconf.Active;
            directoryEntry.Text = xmlconf.Path;
            // NMonitors minus one is the highest valid index. With two monitors, a stored 1 is
            // applied, while a stored 2 leaves the combo on 0, such as when fewer monitors are
            // connected than at save time.
            if (xmlconf.Screen <= (Gdk.Screen.Default.NMonitors - 1))
            {
                screenCombo.Active = xmlconf.Screen;
            }
            timeoutEntry.Text = xmlconf.Timeout.ToString();
            txFontSize.Text = xmlconf.TotalFontSize.ToString();
            pauseEntry.Text = xmlconf.PauseTime.ToString();
            pauseCheck.Active = xmlconf.PauseActive;
            // Colours are stored as three ushort channels in red, green, blue order, matching
            // Gdk.Color's 16-bit channels, so each array must hold at least three values.
            btFontColor.Color = new Gdk.Color()
            {
                Red = xmlconf.FontColor[0],
                Green = xmlconf.FontColor[1],
                Blue = xmlconf.FontColor[2]
            };
            txBackPath.Text = xmlconf.BackgroundPicturePath;
            ckUseBgPicture.Active = xmlconf.UseBackgroundPicture;
            btBgColor.Color = new Gdk.Color()
            {
                Red = xmlconf.BackgroundColor[0],
                Green = xmlconf.BackgroundColor[1],
                Blue = xmlconf.BackgroundColor[2]
            };
            ckTransparentTotal.Active = xmlconf.UseTransparentLabel;
            btTotalColor.Color = new Gdk.Color()
            {
                Red = xmlconf.LabelBackgroundColor[0],
                Green = xmlconf.LabelBackgroundColor[1],
                Blue = xmlconf.LabelBackgroundColor[2]
            };
            ckHideGrid.Active = xmlconf.HideDataGrid;
            // Setting videoCheck triggers CkUseVideo_Toggled only if the value changes; the
            // constructor calls the handler again afterwards either way.
            videoCheck.Active = xmlconf.UseVideoPlayer;
        }

        /// <summary>
        /// The combo text is the monitor index, so converting it back to an integer selects the
        /// monitor whose geometry the test window uses.
        /// </summary>
        void TestButton_Clicked(XDctrButtonWT button)
        {
            ShowTestWindowOnScreen(Convert.ToInt32(screenCombo.ActiveText));
        }

        /// <summary>
        /// Closes without saving, so nothing changed in the dialog is kept.
        /// </summary>
        void ExitButton_Clicked(XDctrButtonWT sender)
        {
            Destroy();
        }

        /// <summary>
        /// Builds a new config entirely from the current widget state rather than editing the
        /// loaded one, so every field written here replaces the stored value.
        /// </summary>
        void SaveButton_Clicked(XDctrButtonWT sender)
        {
            RalnoRa.Entities.SecondScreenConfig xmlconf = new RalnoRa.Entities.SecondScreenConfig();

            xmlconf.Active = activeCheck.Active;
            xmlconf.Path = directoryEntry.Text;
            // The Active index is stored directly; it equals the monitor number because the
            // options were built in index order.
            xmlconf.Screen = screenCombo.Active;
            try
            {
                // These conversions run inside the try block, so an exception from them is caught
                // by the handler below.
                xmlconf.Timeout = Convert.ToInt32(timeoutEntry.Text);
                // Convert.ToInt32 throws on empty or non-numeric text, so a cleared font-size
                // field sends control to the catch block and nothing is saved.
                xmlconf.TotalFontSize = Convert.ToInt32(txFontSize.Text);
                xmlconf.PauseTime = Convert.ToInt32(pauseEntry.Text);
                xmlconf.PauseActive = pauseCheck.Active;
                xmlconf.FontColor = new ushort[] { btFontColor.Color.Red, btFontColor.Color.Green, btFontColor.Color.Blue };
                xmlconf.BackgroundPicturePath = txBackPath.Text;
                xmlconf.UseBackgroundPicture = ckUseBgPicture.Active;
                xmlconf.BackgroundColor = new ushort[] { btBgColor.Color.Red, btBgColor.Color.Green, btBgColor.Color.Blue };
                xmlconf.UseTransparentLabel = ckTransparentTotal.Active;
                xmlconf.LabelBackgroundColor = new ushort[] { btTotalColor.Color.Red, btTotalColor.Color.Green, btTotalColor.Color.Blue };
                xmlconf.HideDataGrid = ckHideGrid.Active;
                xmlconf.UseVideoPlayer = videoCheck.Active;

                RalnoRa.Data.ConfigProvider cp = new ConfigProvider();
                // Whether a config can currently be read decides the second argument of Save. A
                // separate config object is used for this check so that xmlconf keeps the widget
                // values.
                if (cp.Get(new RalnoRa.Entities.SecondScreenConfig()))
                {
                    cp.Save(xmlconf, false);
                }
                else
                {
                    cp.Save(xmlconf, true);
                }
                // The pause time goes to SecondScreenUI right after saving, and the window closes
                // only once both the save and this call have succeeded.
                XRest.SecondScreenUI.SetPauseTime(xmlconf.PauseTime);
                Destroy();
            }
            catch (Exception ex)
            {
                // On any failure the dialog stays open with the entered values, shows a translated
                // warning and logs the exception, so the field can be corrected and saved again.
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14312));
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Shows a white, undecorated, always-on-top 400 by 200 window centred on the chosen
        /// monitor and destroys it after five seconds, so the user can see which physical screen an
        /// index refers to.
        /// </summary>
        private void ShowTestWindowOnScreen(Int32 screenIndex)
        {
            Int32 monitorWidth = 0;
            Int32 monitorHeight = 0;
            Int32 monitorRight = 0;
            Int32 monitorBottom = 0;
            Gdk.Rectangle rect;

            // GetMonitorGeometry returns the monitor's area in whole-screen coordinates, so its
            // right and bottom edges already include the monitor's offset.
            rect = Gdk.Screen.Default.GetMonitorGeometry(screenIndex);
            monitorWidth = rect.Right - rect.Left;
            monitorHeight = rect.Bottom - rect.Top;
            monitorRight = rect.Right;
            monitorBottom = rect.Bottom;


            Gtk.Window win = new Gtk.Window(Gtk.WindowType.Toplevel);
            win.Decorated = false;
            win.TransientFor = this;
            win.Modal = true;
            win.TypeHint = Gdk.WindowTypeHint.Dialog;
            win.WidthRequest = 400;
            win.HeightRequest = 200;
            win.CanDefault = false;
            win.CanFocus = false;

            Fixed fix = new Fixed();
            fix.WidthRequest = 400;
            fix.HeightRequest = 200;

            Label label = new Label("TESTING SCREEN " + screenIndex.ToString() + " FOR 5 SECONDS");
            label.WidthRequest = 400;
            label.HeightRequest = 200;
            label.Xalign = 0.5f;
            fix.Put(label, 0, 0);

            win.Add(fix);

            Gdk.Color color = new Gdk.Color();
            Gdk.Color.Parse("white", ref color);

            // The midpoint is the far edge minus half the monitor size, and half the 400 by 200
            // window is then subtracted. For a monitor with Left 1920, Right 3840, Top 0 and
            // Bottom 1080, this gives x = 3840 - 960 - 200 = 2680 and y = 1080 - 540 - 100 = 440.
            Int32 x = (monitorRight - (monitorWidth / 2)) - 200;
            Int32 y = (monitorBottom - (monitorHeight / 2)) - 100;

            win.ModifyBg(StateType.Normal, color);
            win.Decorated = false;
            win.KeepAbove = true;
            win.Move(x, y);
            win.ShowAll();

            // System.Timers.Timer raises Elapsed on a pool thread and by default repeats every
            // interval. The handler therefore stops and disposes the timer, and passes the destroy
            // call to the GTK main loop through Application.Invoke, since widgets must only be
            // touched on that thread.
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Elapsed += (a, b) =>
            {
                timer.Stop();
                timer.Dispose();
                Gtk.Application.Invoke((s, e) => win.Destroy());
            };
            // Interval is in milliseconds, matching the five seconds shown in the label; enabling
            // the timer starts the countdown.
            timer.Interval = 5000;
            timer.Enabled = true;
        }

        /// <summary>
        /// Runs when any entry gains focus. The keyboard button is disabled first and re-enabled
        /// only when the sender is exactly an EntryXD, TextView or FormatedEntryWT that holds
        /// focus; because GetType is compared for equality, subclasses of these types do not match.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            buttonKeyboard.Sensitive = false;

            if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender as EntryXD;
                buttonKeyboard.Sensitive = true;
            }

            if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
            {
                currentFocusedObject = sender as TextView;
                buttonKeyboard.Sensitive = true;
            }

            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender as FormatedEntryWT;
                buttonKeyboard.Sensitive = true;
            }
        }

        /// <summary>
        /// Does nothing until ActivateKeyboard has recorded a field. An EntryXD with AlphaNumeric
        /// format gets the full KeyboardWT, which receives the entry by reference; any other format
        /// gets the numeric keypad.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD entry = currentFocusedObject as EntryXD;

                    if (entry.Format == EntryXD.FormatType.AlphaNumeric)
                    {
                        EntryXD currentTextEntry = currentFocusedObject as EntryXD;
                        KeyboardWT keyBoard = new KeyboardWT(this, ref currentTextEntry, false);
                        this.ShowAll();
                    }
                    else
                    {
                        XDctrNumericKeyboardWT numKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");

                        // Run blocks until the keypad closes, and its result must be a boxed
                        // Decimal or the cast throws. The value replaces the whole entry text.
                        Decimal val = (Decimal)numKeyboard.Run();
                        entry.Text = val.ToString();
                    }
                }

                if (currentFocusedObject.GetType() == typeof(TextView))
                {
                    TextView textView = currentFocusedObject as TextView;
                    // A TextView gets the full keyboard with an extra flag, and that keyboard
                    // window is made modal over this dialog.
                    KeyboardWT keyBoard = new KeyboardWT(this, ref textView, false, true);
                    keyBoard.Modal = true;
                }
            }
        }
    }
}
