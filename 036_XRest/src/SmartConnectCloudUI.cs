/*
 * Runs a GTK wizard that collects cloud connection choices and account credentials, checks them,
 * and then runs a queue of setup steps while showing their progress. Page 2 sets the cloud type
 * and, on Windows, whether to install the service. Leaving page 2 copies that type into the
 * model's MainStoreConnect and rebuilds page 3 in place through closures. Page 3 entries write
 * into the model and reset the validation flags on every change. Finish re-runs both validations,
 * waits for them by pumping GTK events, then appends a progress page and runs steps that each go
 * on only while _processStatus stays true. _isProcessing blocks Back, Next, Finish and Exit from
 * the start of Finish until the run ends or validation fails.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class SmartConnectCloudUI : CommonWizardUI
    {
        #region Controls

        /// <summary>
        /// Set at the start of Finish and held through validation and the step run. Back, Exit and
        /// user-clicked Next and Finish return early while it is true. It is cleared when
        /// validation fails or when the completion handler runs.
        /// </summary>
        private bool _isProcessing = false;

        /// <summary>
        /// Values 0, 1 or 2 come from the page-2 radio buttons, and 0 matches the first button,
        /// which starts active in its group. When the model already has an account those buttons
        /// are never built, so the value stays 0. Type 1 turns on the main-store section of page 3.
        /// Type 2 swaps the store-name entry for a server validation button and queues
        /// UpdateCredentials instead of SendCredentials.
        /// </summary>
        private int _xdCloudType;
        /// <summary>
        /// Changed only by the Windows checkbox. Finish queues the download, extract, install and
        /// clean steps only when this is true and the service is not installed.
        /// </summary>
        private bool _acceptInstall;

        /// <summary>
        /// These three closures are assigned in WizardBuildThirdPage over the page-3 container, so
        /// they must exist before Next leaves page 2 or Finish runs. "Locked" means the container
        /// is insensitive, and Finish's wait loops poll IsPage3Locked.
        /// </summary>
        private System.Action RefreshPage3;
        private Action<bool> LockPage3;
        private Func<bool> IsPage3Locked;

        /// <summary>
        /// Both flags are reset to false by the Clean methods whenever a related entry changes, and
        /// set by the validation methods. Finish reads them after waiting, so a result counts only
        /// while the entries stay unchanged.
        /// </summary>
        private bool _mainStoreValidated;
        private bool _storeValidated;

        private EntryXD _entryMainAccount;
        private EntryXD _entryMainAccountPass;

        /// <summary>
        /// Row with the label and the validate button. The validation methods append exactly one of
        /// the three status images after the button, and CleanMainAccountValidation removes all
        /// three first, so at most one is shown.
        /// </summary>
        private Gtk.HBox _mainAccountValidation;
        private Gtk.Image _imgMainAccountValidationSpinner;
        private Gtk.Image _imgMainAccountValidationOk;
        private Gtk.Image _imgMainAccountValidationNotOk;
        private Gtk.Label _mainAccountValidationError;

        private EntryXD _entryAccount;
        private EntryXD _entryAccountPass;
        private EntryXD _entryAccountName;
        private Gtk.HBox _accountValidation;
        private Gtk.Image _imgAccountValidationSpinner;
        private Gtk.Image _imgAccountValidationOk;
        private Gtk.Image _imgAccountValidationNotOk;
        private Gtk.Label _accountValidationError;

        #endregion

        #region Process vars

        /// <summary>
        /// _processIndex counts the steps that did their work. _processStatus starts true before
        /// the run, and each step acts only while it is still true. After the first failure every
        /// later step does nothing and the status stays false to the end.
        /// </summary>
        private int _processIndex = 0;
        private bool _processStatus = false;

        private Gtk.Label _lbProcess;
        private Gtk.Label _lbProcessDescription;
        private Gtk.Label _lbProcessStatus;
        private Gtk.ProgressBar _progressBar;

        #endregion

        /// <summary>
        /// Model that the page-3 entries write into. The validation, credential and service calls
        /// all go through it.
        /// </summary>
        private XDCloudBusinessModel _model = new XDCloudBusinessModel();
        private bool _isWindows = Platform.IsWindows;
        /// <summary>
        /// Starts at 1, so the first of the four function radio buttons on page 2 is built as
        /// active.
        /// </summary>
        private int _xdCloudFunction = 1;

        #region Constructor

        /// <summary>
        /// Pages are added in order, so their indices are 0, 1 and 2. The progress page becomes a
        /// fourth page only when Finish passes validation.
        /// </summary>
        public SmartConnectCloudUI(Gtk.Window parent) : base(parent, 600, 600, "SmartConnectCloudUI", Language.Translate(42929) + " \"" + Language.Translate(40725) + "\"")
        {
            WizardBuildFirstPage();
            WizardBuildSecondPage();
            WizardBuildThirdPage();
            CurrentPage = 0;

            ShowAll();

            Run();
        }

        private void WizardBuildFirstPage()
        {
            VBox contentHBox = new VBox();

            // Both {0} placeholders are filled with the same translated text (40725), once in the
            // heading and once in the first bullet.
            Label description = new Label(string.Format(Language.Translate(42930) + " {0}:\n\n- " + Language.Translate(42931) + " {0}\n\n- " + Language.Translate(42932) + "\n\n- " + Language.Translate(42934) + "\n\n- " + Language.Translate(42936), Language.Translate(40725)));
            description.LineWrap = true;
            description.LineWrapMode = Pango.WrapMode.Word;
            description.ModifyFont(Pango.FontDescription.FromString("sans 12"));
            contentHBox.PackStart(description, true, true, 5);

            AddPage(Language.Translate(40805), contentHBox, ResourceManagerUtil.GetPixbuf("32x32.i.png"));
        }

        private void WizardBuildSecondPage()
        {
            VBox contentVBox = new VBox(false, 0);

            // The cloud-type choice appears only when the model has no account. Otherwise
            // _xdCloudType stays 0, so MainStoreConnect becomes false when Next leaves this page.
            if (!_model.HasAccount)
            {
                Label cloudDesc = new Label(Language.Translate(32680) + " " + Language.Translate(40725)) { Xalign = 0 };

                RadioButton rbSyncCloud = new RadioButton(Language.Translate(42940));
                // Each handler writes a fixed type: 0, 1 or 2. The second and third buttons join
                // the first button's group, so only one of the three can be active.
                rbSyncCloud.Clicked += (a, b) => { _xdCloudType = 0; };
                RadioButton rbSmartCloud = new RadioButton(rbSyncCloud, Language.Translate(42941));
                rbSmartCloud.Clicked += (a, b) => { _xdCloudType = 1; };
                RadioButton rbGetPrinter = new RadioButton(rbSyncCloud, Language.Translate(42945));
                rbGetPrinter.Clicked += (a, b) => { _xdCloudType = 2; };

                VBox vbRButtons = new VBox(true, 0);
                vbRButtons.PackStart(rbSyncCloud, false, false, 0);
                vbRButtons.PackStart(rbSmartCloud, false, false, 0);
                vbRButtons.PackStart(rbGetPrinter, false, false, 0);
                HBox hbRButtons = new HBox();
                hbRButtons.PackStart(vbRButtons, false, false, (uint)ViewUtils.scale(20));

                VBox vbConnect1 = new VBox();
                vbConnect1.PackStart(new Dummie(), false, false, (uint)ViewUtils.scaleHeight(2));
                vbConnect1.PackStart(cloudDesc, false, false, 0);
                vbConnect1.PackStart(hbRButtons, false, false, 0);

                HBox hbConnect1 = new HBox();
                hbConnect1.PackStart(vbConnect1, false, false, (uint)ViewUtils.scale(20));

                VBox vbPackConnect1 = new VBox();
                vbPackConnect1.PackStart(hbConnect1, false, false, 0);
                vbPackConnect1.PackStart(new HSeparator(), true, true, 0);
                SkinUtilsUI.Font.SetLabelFont(cloudDesc, true, SkinUtilsUI.Font.FontSize.H3);
                SkinUtilsUI.Font.SetLabelFontColor(cloudDesc, "#000");
                contentVBox.PackStart(vbPackConnect1, true, true, 0);
            }

            Label cloudEnableDesc = new Label(Language.Translate(42946)) { Xalign = 0 };

            // Active is computed from the current _xdCloudFunction, so the default of 1 selects
            // this button. Each handler then stores its own number, 1 to 4.
            RadioButton rbXdCloudEnable = new RadioButton(Language.Translate(42947)) { Active = _xdCloudFunction == 1 };
            rbXdCloudEnable.Clicked += (a, b) => { _xdCloudFunction = 1; };
            RadioButton rbXdCloudIP = new RadioButton(rbXdCloudEnable, Language.Translate(42948)) { Active = _xdCloudFunction == 2 };
            rbXdCloudIP.Clicked += (a, b) => { _xdCloudFunction = 2; };
            RadioButton rbXdCloudAuto = new RadioButton(rbXdCloudEnable, Language.Translate(42951)) { Active = _xdCloudFunction == 3 };
            rbXdCloudAuto.Clicked += (a, b) => { _xdCloudFunction = 3; };
            RadioButton rbXdCloudOff = new RadioButton(rbXdCloudEnable, Language.Translate(42954)) { Active = _xdCloudFunction == 4 };
            rbXdCloudOff.Clicked += (a, b) => { _xdCloudFunction = 4; };

            VBox vbRXdCloudButtons = new VBox(true, ViewUtils.scaleHeight(5));
            vbRXdCloudButtons.PackStart(rbXdCloudEnable, false, false, 0);
            vbRXdCloudButtons.PackStart(rbXdCloudIP, false, false, 0);
            vbRXdCloudButtons.PackStart(rbXdCloudAuto, false, false, 0);
            vbRXdCloudButtons.PackStart(rbXdCloudOff, false, false, 0);
            HBox hbRXdCloudButtons = new HBox();
            hbRXdCloudButtons.PackStart(vbRXdCloudButtons, false, false, (uint)ViewUtils.scale(20));

            VBox vbConnect2 = new VBox();
            vbConnect2.PackStart(new Dummie(), false, false, (uint)ViewUtils.scaleHeight(2));
            vbConnect2.PackStart(cloudEnableDesc, false, false, 0);
            vbConnect2.PackStart(hbRXdCloudButtons, false, false, 0);

            HBox hbConnect2 = new HBox();
            hbConnect2.PackStart(vbConnect2, false, false, (uint)ViewUtils.scale(20));

            VBox vbPackConnect2 = new VBox();
            vbPackConnect2.PackStart(hbConnect2, false, false, 0);
            vbPackConnect2.PackStart(new HSeparator(), true, true, 0);
            SkinUtilsUI.Font.SetLabelFont(cloudEnableDesc, true, SkinUtilsUI.Font.FontSize.H3);
            SkinUtilsUI.Font.SetLabelFontColor(cloudEnableDesc, "#000");
            contentVBox.PackStart(vbPackConnect2, true, true, 0);

            // This block is shown on every non-Windows platform, and on Windows only while the
            // model reports the service as not installed. For example, Windows with the service
            // installed shows neither the checkbox nor the label.
            if (!_isWindows || !_model.WebapiInstalled)
            {
                Label installDesc = new Label(Language.Translate(42957) + " " + Language.Translate(40723)) { Xalign = 0 };

                VBox vbInstall = new VBox();
                if (_isWindows)
                {
                    CheckButton webApiBt = new CheckButton(Language.Translate(42964) + " " + Language.Translate(40723));
                    // Copies the checkbox state on each click, so unticking it sets _acceptInstall
                    // back to false.
                    webApiBt.Clicked += (a, b) => { _acceptInstall = webApiBt.Active; };

                    vbInstall.PackStart(webApiBt, false, false, 0);
                }
                else
                {
                    // Non-Windows platforms get only a red notice and no checkbox, so
                    // _acceptInstall stays false there. Finish also queues the service steps only
                    // on Windows.
                    Label webApiLb = new Label(Language.Translate(42965)) { Xalign = 0 };
                    SkinUtilsUI.Font.SetLabelFont(webApiLb, true, SkinUtilsUI.Font.FontSize.Paragraph1);
                    SkinUtilsUI.Font.SetLabelFontColor(webApiLb, "#F00");

                    vbInstall.PackStart(webApiLb, false, false, 0);
                }

                HBox hbInstall = new HBox();
                hbInstall.PackStart(vbInstall, false, false, (uint)ViewUtils.scale(20));

                VBox vbInstall2 = new VBox();
                vbInstall2.PackStart(new Dummie(), false, false, (uint)ViewUtils.scaleHeight(2));
                vbInstall2.PackStart(installDesc, false, false, 0);
                vbInstall2.PackStart(hbInstall, false, false, 0);

                HBox hbInstall2 = new HBox();
                hbInstall2.PackStart(vbInstall2, false, false, (uint)ViewUtils.scale(20));

                SkinUtilsUI.Font.SetLabelFont(installDesc, true, SkinUtilsUI.Font.FontSize.H3);
                SkinUtilsUI.Font.SetLabelFontColor(installDesc, "#000");
                contentVBox.PackStart(hbInstall2, true, true, 0);
            }

            AddPage(Language.Translate(42968) + " " + Language.Translate(40725), contentVBox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
        }

        private void WizardBuildThirdPage()
        {
            VBox contentVBox = new VBox(false, 0);

            // The page container is captured so page 3 can be cleared and rebuilt in place after
            // AddPage has already registered it.
            RefreshPage3 = () => BuildThirdPage(contentVBox);

            // Locking sets the whole page insensitive, which blocks entry edits and button clicks.
            // IsPage3Locked reads the inverse of that flag.
            LockPage3 = new Action<bool>(lockPage => contentVBox.Sensitive = !lockPage);

            IsPage3Locked = () => !contentVBox.Sensitive;

            AddPage(Language.Translate(42975), contentVBox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
        }

        /// <summary>
        /// Reached through RefreshPage3 each time Next leaves page 2, so it reads the final
        /// _xdCloudType and MainStoreConnect. Each call replaces the entry, row, image and label
        /// fields with new widgets, and the validation methods then act on these latest instances.
        /// </summary>
        private void BuildThirdPage(VBox contentVBox)
        {
            // Labels are 60 scaled units wide for type 2 and 80 otherwise. The entry width stays
            // at 150 scaled units in both cases.
            int labelWidth = ViewUtils.scale(_xdCloudType == 2 ? 60 : 80);
            int entryWidth = ViewUtils.scale(150);
            int imgWidth = ViewUtils.scale(30);
            int btnHeight = ViewUtils.scaleHeight(35);

            // The children are copied with ToList before removal so the removal does not change
            // the collection being enumerated. Clearing first keeps repeated Back and Next trips
            // from stacking sections on the page.
            contentVBox.Children.ToList().ForEach(x => contentVBox.Remove(x));

            // The main-store section exists only when MainStoreConnect is true, which Next sets
            // when type 1 was chosen.
            if (_model.XDCloud.MainStoreConnect)
            {
                #region building_page_4_main_account

                Label desc0 = new Label(_model.HasAccount ? Language.Translate(42979) : Language.Translate(42981)) { Xalign = 0 };
                SkinUtilsUI.Font.SetLabelFont(desc0, true, SkinUtilsUI.Font.FontSize.H3);
                SkinUtilsUI.Font.SetLabelFontColor(desc0, "#000");

                Label labelMainUsername = new Label(Language.Translate(33003)) { WidthRequest = labelWidth, Xalign = 0 };
                // The account is pre-filled from the model, but the password entry always starts
                // blank. Both entries call MainAccountChanged, which copies them into the model
                // and clears any earlier result.
                _entryMainAccount = GetNewEntryText(_model.XDCloud.MainStoreAccount, -1, 100, true);
                _entryMainAccount.WidthRequest = entryWidth;
                _entryMainAccount.Changed += MainAccountChanged;
                HBox main1 = new HBox(false, ViewUtils.scale(5));
                main1.PackStart(labelMainUsername, false, false, 0);
                main1.PackStart(_entryMainAccount, false, false, 0);

                Label labelMainPassword = new Label(Language.Translate(36307)) { WidthRequest = labelWidth, Xalign = 0 };
                _entryMainAccountPass = GetNewEntryText("", -1, 100, true);
                _entryMainAccountPass.WidthRequest = entryWidth - imgWidth;
                // Characters are masked at first. The eye image in the event box flips Visibility
                // on each button release.
                _entryMainAccountPass.Visibility = false;
                _entryMainAccountPass.Changed += MainAccountChanged;
                EventBox eventBoxMainShowPass = new EventBox() { WidthRequest = imgWidth };
                eventBoxMainShowPass.VisibleWindow = false;
                eventBoxMainShowPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
                eventBoxMainShowPass.ButtonReleaseEvent += (a, b) => { _entryMainAccountPass.Visibility = !_entryMainAccountPass.Visibility; };
                HBox main2A = new HBox(false, ViewUtils.scale(5));
                main2A.PackStart(_entryMainAccountPass, true, true, 0);
                main2A.PackStart(eventBoxMainShowPass, true, true, 0);
                HBox main2 = new HBox(false, ViewUtils.scale(5));
                main2.PackStart(labelMainPassword, false, false, 0);
                main2.PackStart(main2A, false, false, 0);

                Label labelAccountValidation = new Label(Language.Translate(33461) + ":") { WidthRequest = labelWidth, Xalign = 0 };
                XDctrButtonWT btnAccountValidation = GetNewButton(Language.Translate(4116), -1, ButtonType.APP_Button_New_v3);
                btnAccountValidation.WidthRequest = entryWidth - imgWidth;
                btnAccountValidation.HeightRequest = btnHeight;
                // The button calls the same method Finish calls with null arguments.
                btnAccountValidation.ButtonReleaseEvent += MainAccountValidation;
                _mainAccountValidation = new HBox(false, ViewUtils.scale(5));
                _mainAccountValidation.PackStart(labelAccountValidation, false, false, 0);
                _mainAccountValidation.PackStart(btnAccountValidation, false, false, 0);
                // All three status images are created here but not packed. MainAccountValidation
                // packs the one that matches the current state.
                _imgMainAccountValidationSpinner = new Image(new Gdk.PixbufAnimation(Constant.PathImageControls + "spinner.gif")) { WidthRequest = imgWidth, HeightRequest = btnHeight };
                _imgMainAccountValidationOk = new Image(new Gdk.Pixbuf(Constant.PathImageControls + "button_ok.png", imgWidth, btnHeight)) { WidthRequest = imgWidth, HeightRequest = btnHeight };
                _imgMainAccountValidationNotOk = new Image(new Gdk.Pixbuf(Constant.PathImageControls + "cross.png", imgWidth, btnHeight)) { WidthRequest = imgWidth, HeightRequest = btnHeight };
                _mainAccountValidationError = new Label { Xalign = 0 };
                SkinUtilsUI.Font.SetLabelFontColor(_mainAccountValidationError, "#F00");

                VBox connect1 = new VBox(true, ViewUtils.scaleHeight(5));
                connect1.PackStart(main1, false, false, 0);
                connect1.PackStart(main2, false, false, 0);
                connect1.PackStart(_mainAccountValidation, false, false, 0);
                connect1.PackStart(_mainAccountValidationError, false, false, 0);
                HBox connect1A = new HBox();
                connect1A.PackStart(new Dummie(), false, false, (uint)ViewUtils.scale(10));
                connect1A.PackStart(connect1, false, false, 0);
                VBox connect2 = new VBox();
                connect2.PackStart(new Dummie(), false, false, (uint)ViewUtils.scaleHeight(2));
                connect2.PackStart(desc0, false, false, 0);
                connect2.PackStart(new Dummie(), false, false, (uint)ViewUtils.scaleHeight(2));
                connect2.PackStart(connect1A, false, false, 0);
                connect2.PackStart(new Dummie(), false, false, (uint)ViewUtils.scaleHeight(2));
                connect2.PackStart(new HSeparator(), true, true, 0);

                HBox connect3Row = new HBox();
                connect3Row.PackStart(new Dummie(), true, true, 0);
                connect3Row.PackStart(connect2, false, false, 0);
                connect3Row.PackStart(new Dummie(), true, true, 0);
                contentVBox.PackStart(connect3Row, false, false, 0);

                #endregion
            }

            #region building_page_4

            // Heading choice: 32680 when an account exists, else 42981 for type 2, else 42985.
            Label desc20 = new Label(_model.HasAccount ? Language.Translate(32680) : _xdCloudType == 2 ? Language.Translate(42981) : Language.Translate(42985)) { Xalign = 0 };
            SkinUtilsUI.Font.SetLabelFont(desc20, true, SkinUtilsUI.Font.FontSize.H3);
            SkinUtilsUI.Font.SetLabelFontColor(desc20, "#000");

            Label lbUsername = new Label(Language.Translate(33003)) { WidthRequest = labelWidth, Xalign = 0 };
            // The account entry shows the model's Account and is not editable. AccountCanNotChange
            // also restores the text if it changes, so validation always checks the model's own
            // Account.
            _entryAccount = GetNewEntryText(_model.XDCloud.Account, -1, 100, true);
            _entryAccount.IsEditable = false;
            _entryAccount.WidthRequest = entryWidth;
            _entryAccount.Changed += AccountCanNotChange;
            HBox hbUsername = new HBox(false, ViewUtils.scale(5));
            hbUsername.PackStart(lbUsername, false, false, 0);
            hbUsername.PackStart(_entryAccount, false, false, 0);

            Label lbPass = new Label(Language.Translate(30287)) { WidthRequest = labelWidth, Xalign = 0 };
            // The password starts blank and is masked. Each change goes through AccountChanged
            // into the model's Pass and clears _storeValidated.
            _entryAccountPass = GetNewEntryText("", -1, 100, true);
            _entryAccountPass.WidthRequest = entryWidth - imgWidth;
            _entryAccountPass.Visibility = false;
            _entryAccountPass.Changed += AccountChanged;
            EventBox eventBoxShowPass = new EventBox() { WidthRequest = imgWidth };
            eventBoxShowPass.VisibleWindow = false;
            eventBoxShowPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
            eventBoxShowPass.ButtonReleaseEvent += (a, b) => { _entryAccountPass.Visibility = !_entryAccountPass.Visibility; };
            HBox hbPass1 = new HBox(false, ViewUtils.scale(5));
            hbPass1.PackStart(_entryAccountPass, true, true, 0);
            hbPass1.PackStart(eventBoxShowPass, true, true, 0);
            HBox hbPass2 = new HBox(false, ViewUtils.scale(5));
            hbPass2.PackStart(lbPass, false, false, 0);
            hbPass2.PackStart(hbPass1, false, false, 0);

            VBox vbBasic1 = new VBox(true, ViewUtils.scaleHeight(5));
            vbBasic1.PackStart(hbUsername, false, false, 0);
            vbBasic1.PackStart(hbPass2, false, false, 0);

            // Type 2 gets a validate button with three unpacked status images, checked on the
            // server. The other types get a store-name entry instead, which AccountValidation
            // checks only for being non-empty.
            if (_xdCloudType == 2)
            {
                Label lbAccountValidation = new Label(Language.Translate(33461) + ":") { WidthRequest = labelWidth, Xalign = 0 };
                XDctrButtonWT btbAccountValidation = GetNewButton(Language.Translate(4116), -1, ButtonType.APP_Button_New_v3);
                btbAccountValidation.WidthRequest = entryWidth - imgWidth;
                btbAccountValidation.HeightRequest = btnHeight;
                btbAccountValidation.ButtonReleaseEvent += AccountValidation;
                _accountValidation = new HBox(false, ViewUtils.scale(5));
                _accountValidation.PackStart(lbAccountValidation, false, false, 0);
                _accountValidation.PackStart(btbAccountValidation, false, false, 0);
                _imgAccountValidationSpinner = new Image(new Gdk.PixbufAnimation(Constant.PathImageControls + "spinner.gif")) { WidthRequest = imgWidth, HeightRequest = btnHeight };
                _imgAccountValidationOk = new Image(new Gdk.Pixbuf(Constant.PathImageControls + "button_ok.png", imgWidth, btnHeight)) { WidthRequest = imgWidth, HeightRequest = btnHeight };
                _imgAccountValidationNotOk = new Image(new Gdk.Pixbuf(Constant.PathImageControls + "cross.png", imgWidth, btnHeight)) { WidthRequest = imgWidth, HeightRequest = btnHeight };

                vbBasic1.PackStart(_accountValidation, false, false, 0);
            }
            else
            {
                Label lbAccountName = new Label(Language.Translate(30444)) { WidthRequest = labelWidth, Xalign = 0 };
                _entryAccountName = GetNewEntryText(_model.XDCloud.Store, -1, 100, true);
                _entryAccountName.WidthRequest = entryWidth;
                _entryAccountName.Changed += AccountChanged;
                HBox hbAccountName = new HBox(false, ViewUtils.scale(5));
                hbAccountName.PackStart(lbAccountName, false, false, 0);
                hbAccountName.PackStart(_entryAccountName, false, false, 0);

                vbBasic1.PackStart(hbAccountName, false, false, 0);
            }

            // This error label sits below either variant and is cleared by CleanAccountValidation.
            _accountValidationError = new Label { Xalign = 0 };
            SkinUtilsUI.Font.SetLabelFontColor(_accountValidationError, "#F00");
            vbBasic1.PackStart(_accountValidationError, false, false, 0);

            HBox hbBasic = new HBox();
            hbBasic.PackStart(new Dummie(), false, false, (uint)ViewUtils.scale(10));
            hbBasic.PackStart(vbBasic1, false, false, 0);

            VBox vbBasic2 = new VBox();
            vbBasic2.PackStart(new Dummie(), false, false, (uint)ViewUtils.scaleHeight(2));
            vbBasic2.PackStart(desc20, false, false, 0);
            vbBasic2.PackStart(new Dummie(), false, false, (uint)ViewUtils.scaleHeight(2));
            vbBasic2.PackStart(hbBasic, false, false, 0);
            vbBasic2.PackStart(new Dummie(), true, false, 0);

            HBox connect3 = new HBox();
            connect3.PackStart(new Dummie(), true, true, 0);
            connect3.PackStart(vbBasic2, false, false, 0);
            connect3.PackStart(new Dummie(), true, true, 0);
            contentVBox.PackStart(connect3, true, true, 0);
            #endregion

            // Called because the widgets are added after the page was first shown; without it the
            // new children would stay hidden.
            contentVBox.ShowAll();
        }

        /// <summary>
        /// Called from Finish only after both validations pass, and it appends the page after page
        /// 3. UpdateProcessStatus and UpdateProcessStatusFinished write to the label and
        /// progress-bar fields assigned here.
        /// </summary>
        private void BuildFourthPage()
        {
            int btnHeight = ViewUtils.scaleHeight(35);

            _lbProcess = new Gtk.Label(Language.Translate(42989) + "...");
            _lbProcess.Xalign = 0.5f;
            SkinUtilsUI.Font.SetLabelFont(_lbProcess, true, SkinUtilsUI.Font.FontSize.H3);
            SkinUtilsUI.Font.SetLabelFontColor(_lbProcess, "#000");

            _lbProcessDescription = new Gtk.Label();
            _lbProcessDescription.Xalign = 0f;
            _lbProcessDescription.HeightRequest = btnHeight;

            _lbProcessStatus = new Gtk.Label();
            _lbProcessStatus.Xalign = 1f;
            _lbProcessStatus.HeightRequest = btnHeight;

            HBox hbStatus = new HBox();
            hbStatus.PackStart(_lbProcessDescription, true, true, 0);
            hbStatus.PackStart(_lbProcessStatus, true, true, 0);

            _progressBar = new ProgressBar();

            VBox vbProcess = new VBox(false, 0);
            vbProcess.PackStart(new Dummie(), true, true, 0);
            vbProcess.PackStart(_lbProcess, true, true, 0);
            vbProcess.PackStart(new Dummie(), true, true, 0);
            vbProcess.PackStart(hbStatus, true, true, 0);
            vbProcess.PackStart(_progressBar, true, false, 0);
            vbProcess.PackStart(new Dummie(), true, true, 0);
            HBox hbMainProcess = new HBox();
            // The progress column has 100 scaled units of padding, which keeps the bar away from
            // the window edges.
            hbMainProcess.PackStart(vbProcess, true, true, (uint)ViewUtils.scale(100));

            VBox formProcess = new VBox(false, 0);
            formProcess.PackStart(hbMainProcess, true, true, 0);
            formProcess.ShowAll();

            AddPage(Language.Translate(32672), formProcess, ResourceManagerUtil.GetPixbuf("32x32.i.png"));
        }

        #endregion

        #region Wizard Controls

        public bool Processed { get; private set; }

        #region FormButtonBack

        /// <summary>
        /// Back is ignored while validation or the step run is in progress.
        /// </summary>
        public override void FormButtonBack_Clicked(XDctrButtonWT button)
        {
            if (_isProcessing)
                return;

            base.FormButtonBack_Clicked(button);
        }

        #endregion

        #region FormButtonNext

        public override void FormButtonNext_Clicked(XDctrButtonWT button)
        {
            // Finish calls this with a null button while _isProcessing is already true, to move
            // onto the progress page. A user click passes a real button and is ignored during
            // processing.
            if (_isProcessing && button != null )
                return;

            // Leaving page 2, at index 1, sets MainStoreConnect only for type 1, then rebuilds
            // page 3 before it is shown. For example, with type 2 the main-store section is left
            // out and the validate button replaces the store-name entry.
            if (CurrentPage == 1)
            {
                _model.XDCloud.MainStoreConnect = _xdCloudType == 1;
                RefreshPage3();
            }

            base.FormButtonNext_Clicked(button);
        }

        #endregion

        #region FormButtonFinish

        public override void FormButtonFinish_Clicked(XDctrButtonWT button)
        {
            if (_isProcessing)
                return;
            // Set before validation because the wait loops below pump GTK events, and clicks
            // during that time must be ignored.
            _isProcessing = true;

            var validation = true;
            // The main store is checked first, and the store only if that check passes. If the
            // main account is empty, the method shows an error without locking the page, the loop
            // exits at once, and the flag is false, so Finish stops.
            if (_model.XDCloud.MainStoreConnect)
            {
                MainAccountValidation(null, null);
                // Pumps GTK events on the UI thread until the worker's completion, marshalled back
                // with Application.Invoke, calls LockPage3(false). The flag is already final when
                // the loop exits.
                while (IsPage3Locked())
                {
                    Application.RunIteration();
                }
                validation = _mainStoreValidated;
            }

            if (validation)
            {
                // For types other than 2 this check is synchronous and never locks the page, so
                // the loop does not spin. For type 2 with a result already passed, the call does
                // nothing and _storeValidated stays true.
                AccountValidation(null, null);
                while (IsPage3Locked())
                {
                    Application.RunIteration();
                }
                validation = _storeValidated;
            }

            if (validation)
            {
                // The progress page is appended first so the null-button Next call that follows
                // can move onto it.
                BuildFourthPage();
                FormButtonNext_Clicked(null);

                // All wizard buttons are disabled for the run. Only Exit is turned back on, by
                // UpdateProcessStatusFinished.
                FormButtonKeyboard.Sensitive = false;
                FormButtonBack.Sensitive = false;
                FormButtonFinish.Sensitive = false;
                FormButtonExit.Sensitive = false;

                _processIndex = 0;
                _processStatus = true;

                var actionsCollection = new BackgroundActionsWorker();
                // The first queued step sends credentials for types 0 and 1 and updates them for
                // type 2. Both are passed true.
                if (_xdCloudType != 2)
                    actionsCollection.AddAction<bool>(SendCredentials, true, Language.Translate(42995));
                else
                    actionsCollection.AddAction<bool>(UpdateCredentials, true, Language.Translate(42996));

                // On Windows with the service missing and the install accepted, the queue holds 6
                // steps: credentials, download, extract, install, clean and verify. If the service
                // is installed it holds 2, and on other platforms only the credentials step.
                if (_isWindows)
                {
                    if (!_model.WebapiInstalled && _acceptInstall)
                    {
                        actionsCollection.AddAction<bool>(DownloadService, _processStatus, Language.Translate(42997) + "...");
                        actionsCollection.AddAction<bool>(ExtractService, _processStatus, Language.Translate(36136) + "...");
                        actionsCollection.AddAction<bool>(InstallService, _processStatus, Language.Translate(42999) + " " + Language.Translate(40723));
                        actionsCollection.AddAction<bool>(CleanTmpFiles, _processStatus, Language.Translate(43006));
                    }
                    actionsCollection.AddAction<bool>(VerifyService, _processStatus, Language.Translate(43008) + " " + Language.Translate(40723));
                }

                // The range runs from 0 to the step count, for example 0 to 6. Each started step
                // sets the value to its index, so the bar reaches Upper only in the completion
                // handler.
                _progressBar.Adjustment.Lower = 0;
                _progressBar.Adjustment.Value = 0;
                _progressBar.Adjustment.Upper = actionsCollection.ActionCount;

                // Both worker events are wrapped in Application.Invoke, so the label and
                // progress-bar updates are queued onto the GTK main loop.
                actionsCollection.BackgroundActionStarted += (sender, e) => Application.Invoke((a, b) => UpdateProcessStatus(e));

                actionsCollection.WorkCompleted += (a, b) => Application.Invoke((c, d) => UpdateProcessStatusFinished());

                actionsCollection.Run();
            }
            else
            {
                // When validation fails the guard is released, so the user can correct the entries
                // and press Finish again.
                _isProcessing = false;
            }
        }

        #endregion

        #region FormButtonExit

        /// <summary>
        /// Exit is ignored during processing. It is disabled during the run and turned back on when
        /// the run ends.
        /// </summary>
        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            if (_isProcessing)
                return;

            base.FormButtonExit_Clicked(button);
        }

        #endregion

        #region MainAccountValidation

        /// <summary>
        /// Resets the flag and the error text and removes every status image, so the next status
        /// starts from an empty row.
        /// </summary>
        private void CleanMainAccountValidation()
        {
            _mainStoreValidated = false;
            _mainAccountValidationError.Text = "";

            _mainAccountValidation.Remove(_imgMainAccountValidationSpinner);
            _mainAccountValidation.Remove(_imgMainAccountValidationOk);
            _mainAccountValidation.Remove(_imgMainAccountValidationNotOk);
        }

        /// <summary>
        /// Runs on every change in either main-store entry. It copies both values into the model
        /// and invalidates the earlier result, so any edit forces a new server check.
        /// </summary>
        private void MainAccountChanged(object sender, EventArgs e)
        {
            CleanMainAccountValidation();

            _model.XDCloud.MainStoreAccount = _entryMainAccount.Text;
            _model.XDCloud.MainStorePass = _entryMainAccountPass.Text;
        }

        /// <summary>
        /// The order of checks is: a missing account, then a missing password, then the server
        /// check. The server check runs only if no passing result exists yet, so a validated
        /// account is left as it is.
        /// </summary>
        private void MainAccountValidation(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_model.XDCloud.MainStoreAccount))
            {
                CleanMainAccountValidation();
                _mainAccountValidation.PackStart(_imgMainAccountValidationNotOk, false, false, 0);
                _mainAccountValidationError.Text = Language.Translate(43010);
                _imgMainAccountValidationNotOk.ShowAll();
            }
            else if (string.IsNullOrEmpty(_model.XDCloud.MainStorePass))
            {
                CleanMainAccountValidation();
                _mainAccountValidation.PackStart(_imgMainAccountValidationNotOk, false, false, 0);
                _mainAccountValidationError.Text = Language.Translate(43013);
                _imgMainAccountValidationNotOk.ShowAll();
            }
            else if (!_mainStoreValidated)
            {
                CleanMainAccountValidation();
                _mainAccountValidation.PackStart(_imgMainAccountValidationSpinner, false, false, 0);
                _imgMainAccountValidationSpinner.ShowAll();
                // Locking the page blocks edits during the request, and Finish's wait loop polls
                // it.
                LockPage3(true);

                var backgroundWorker = new BackgroundWorker();

                backgroundWorker.DoWork += (a, b) =>
                {
                    // BackgroundWorker runs DoWork on a thread-pool thread, so the server call
                    // does not block the GTK loop. The result lands in the shared flag.
                    _mainStoreValidated = _model.XDCloudManager.ValidateMainStoreAccount(_model.XDCloud);
                };

                // The spinner is swapped for the OK or cross image on the GTK loop. The failure
                // branch also sets the 43015 error text.
                backgroundWorker.RunWorkerCompleted += (a, b) =>
                {
                    Application.Invoke((o, c) =>
                    {
                        LockPage3(false);
                        _mainAccountValidation.Remove(_imgMainAccountValidationSpinner);

                        if (_mainStoreValidated)
                        {
                            _mainAccountValidation.PackStart(_imgMainAccountValidationOk, false, false, 0);
                            _imgMainAccountValidationOk.ShowAll();
                        }
                        else
                        {
                            _mainAccountValidation.PackStart(_imgMainAccountValidationNotOk, false, false, 0);
                            _mainAccountValidationError.Text = Language.Translate(43015);
                            _imgMainAccountValidationNotOk.ShowAll();
                        }
                    });
                };

                backgroundWorker.RunWorkerAsync();
            }
        }

        #endregion

        #region AccountValidation

        /// <summary>
        /// The images are touched only for type 2, because only that branch of BuildThirdPage
        /// creates them and packs the validation row.
        /// </summary>
        private void CleanAccountValidation()
        {
            _storeValidated = false;
            _accountValidationError.Text = "";
            if (_xdCloudType == 2)
            {
                _accountValidation.Remove(_imgAccountValidationSpinner);
                _accountValidation.Remove(_imgAccountValidationOk);
                _accountValidation.Remove(_imgAccountValidationNotOk);
            }
        }

        /// <summary>
        /// The password is always copied into the model. Store is copied only when the store-name
        /// entry exists, which is every type except 2.
        /// </summary>
        private void AccountChanged(object sender, EventArgs e)
        {
            CleanAccountValidation();

            _model.XDCloud.Pass = _entryAccountPass.Text;
            if (_xdCloudType != 2)
            {
                _model.XDCloud.Store = _entryAccountName.Text;
            }
        }

        /// <summary>
        /// Uses the same account-then-password checks as the main store. Types other than 2 then
        /// need only a non-empty store name, while type 2 asks the server.
        /// </summary>
        private void AccountValidation(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_model.XDCloud.Account))
            {
                CleanAccountValidation();
                _accountValidationError.Text = Language.Translate(43010);
                if (_xdCloudType == 2)
                {
                    _accountValidation.PackStart(_imgAccountValidationNotOk, false, false, 0);
                    _imgAccountValidationNotOk.ShowAll();
                }
            }
            else if (string.IsNullOrEmpty(_model.XDCloud.Pass))
            {
                CleanAccountValidation();
                _accountValidationError.Text = Language.Translate(43013);
                if (_xdCloudType == 2)
                {
                    _accountValidation.PackStart(_imgAccountValidationNotOk, false, false, 0);
                    _imgAccountValidationNotOk.ShowAll();
                }
            }
            else if (_xdCloudType != 2)//Registar comercial
            {
                CleanAccountValidation();
                if (string.IsNullOrEmpty(_model.XDCloud.Store))
                {
                    _accountValidationError.Text = Language.Translate(43017);
                }
                else
                {
                    // This local success packs no image, since that variant has none. Only the
                    // error label stays cleared.
                    _storeValidated = true;
                }
            }
            else if (!_storeValidated)//Registar impressora
            {
                CleanAccountValidation();
                _accountValidation.PackStart(_imgAccountValidationSpinner, false, false, 0);
                _imgAccountValidationSpinner.ShowAll();
                LockPage3(true);

                var backgroundWorker = new BackgroundWorker();

                backgroundWorker.DoWork += (a, b) =>
                {
                    _storeValidated = _model.XDCloudManager.ValidateStoreAccount(_model.XDCloud);
                };

                backgroundWorker.RunWorkerCompleted += (a, b) =>
                {
                    Application.Invoke((o, c) =>
                    {
                        LockPage3(false);
                        _accountValidation.Remove(_imgAccountValidationSpinner);

                        if (_storeValidated)
                        {
                            _accountValidation.PackStart(_imgAccountValidationOk, false, false, 0);
                            _imgAccountValidationOk.ShowAll();
                        }
                        else
                        {
                            _accountValidationError.Text = Language.Translate(43015);
                            _accountValidation.PackStart(_imgAccountValidationNotOk, false, false, 0);
                            _imgAccountValidationNotOk.ShowAll();
                        }
                    });
                };

                backgroundWorker.RunWorkerAsync();
            }
        }

        #endregion

        #region AccountCanNotChange

        /// <summary>
        /// Any edit is undone by writing the model's Account back. That write raises Changed again,
        /// but the texts now match, so the handler stops there.
        /// </summary>
        private void AccountCanNotChange(object sender, EventArgs e)
        {
            if (_entryAccount.Text != _model.XDCloud.Account)
            {
                _entryAccount.Text = _model.XDCloud.Account;
            }
        }

        #endregion

        #region ProcessVars

        #region UpdateProcessStatus

        /// <summary>
        /// CurrentActionIndex is zero-based. With index 2 of 6, the status reads "3/6" and the bar
        /// is set to 2. Any exception from the widget updates is swallowed.
        /// </summary>
        private void UpdateProcessStatus(BackgroundActionStartedArgs e)
        {
            try
            {
                _lbProcessDescription.Text = e.Description;
                _lbProcessStatus.Text = (e.CurrentActionIndex + 1).ToString() + "/" + e.ActionCount.ToString();
                _progressBar.Adjustment.Value = e.CurrentActionIndex;
            }
            catch { }
        }

        #endregion

        #region UpdateProcessStatusFinished

        /// <summary>
        /// Runs even when a step failed; it sets Processed to whether every step succeeded and
        /// re-enables only Exit.
        /// Back and Finish stay disabled.
        /// </summary>
        private void UpdateProcessStatusFinished()
        {
            try
            {
                // On success the heading shows the done text, the step text is cleared and the bar
                // is filled. On failure only the heading turns red, so the last step description
                // stays visible.
                if (_processStatus)
                {
                    _lbProcess.Text = Language.Translate(40431);
                    _lbProcessDescription.Text = "";
                    _lbProcessStatus.Text = "";
                    _progressBar.Adjustment.Value = _progressBar.Adjustment.Upper;
                }
                else
                {
                    SkinUtilsUI.Font.SetLabelFontColor(_lbProcess, "#F00");
                }
                FormButtonExit.Sensitive = true;
            }
            catch { }

            // Set after the try block so it happens even if a widget update throws. Clearing
            // _isProcessing lets the re-enabled Exit button work.
            Processed = _processStatus;
            _isProcessing = false;
        }

        #endregion

        #region SendCredentials

        /// <summary>
        /// Each step follows this pattern: skip if an earlier step failed, count itself, then store
        /// the model's result as the new overall status.
        /// </summary>
        private void SendCredentials(bool withEdit)
        {
            if (_processStatus)
            {
                _processIndex++;
                _processStatus = _model.SendCredentials(withEdit);
            }
        }


        /// <summary>
        /// Queued instead of SendCredentials when _xdCloudType is 2.
        /// </summary>
        private void UpdateCredentials(bool withEdit)
        {
            if (_processStatus)
            {
                _processIndex++;
                _processStatus = _model.UpdateCredentials(withEdit);
            }
        }
        #endregion

        #region DownloadService

        /// <summary>
        /// Download, extract and install run in queue order. Each depends on the previous one
        /// having left _processStatus true.
        /// </summary>
        private void DownloadService(bool processStatus)
        {
            if (_processStatus)
            {
                _processIndex++;
                _processStatus = _model.DownloadWebApiServiceZip();
            }
        }

        #endregion

        #region ExtractService

        private void ExtractService(bool processStatus)
        {
            if (_processStatus)
            {
                _processIndex++;
                _processStatus = _model.ExtractWebApiServiceZip();
            }
        }

        #endregion

        #region InstallService

        private void InstallService(bool processStatus)
        {
            if (_processStatus)
            {
                _processIndex++;
                _processStatus = _model.InstallWebApiService();
            }
        }

        #endregion

        #region CleanTmpFiles

        /// <summary>
        /// Counts itself regardless of _processStatus and makes no model call, so it never changes
        /// the overall result.
        /// </summary>
        private void CleanTmpFiles(bool processStatus)
        {
            _processIndex++;
        }

        #endregion

        #region VerifyService

        /// <summary>
        /// Verification passes when the model returns a null or empty message. Any text counts as
        /// failure.
        /// </summary>
        private void VerifyService(bool processStatus)
        {
            if (_processStatus)
            {
                _processIndex++;
                string errorMsg = _model.VerifyWebApiService();
                _processStatus = string.IsNullOrEmpty(errorMsg);
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
