/*
 * Shows a modal, undecorated window for one customer: a header with name, phones, email, last
 * purchase date, loyalty points, balance and birth date, then a notebook with three tabs. The
 * first two tabs hold grids of sales document lines and appointments, both filtered by the From/To
 * date pickers. The third tab holds an editable observations text with template, save, print and
 * on-screen keyboard buttons. The constructor makes sure the shared scheduler status and category
 * lists exist, builds every widget, creates the scroll mark and then runs the search once, so the
 * grids are filled when the window opens. Pressing the search button reloads both grids from the
 * two dates, and the observations buttons work on the TextView and on the customer entity held by
 * the window.
 */
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Widgets;
using RalnoRa.Data;
using RalnoRa.Data.Providers;

namespace XRest
{
    /// <summary>
    /// Creating an instance does all the work: it runs the database reads for points, balance,
    /// document lines and appointments, and it shows the window, because MyBuild ends with ShowAll.
    /// </summary>
    public class CustomerHistoryUI : Gtk.Window
    {
        /// <summary>
        /// Becomes TransientFor in MyBuild, which keeps this modal window above the window that
        /// opened it.
        /// </summary>
        private Gtk.Window _parentWindow;
        /// <summary>
        /// The labels, the observations text and both searches read from this entity, and the
        /// observations OK button writes into this same object before saving it.
        /// </summary>
        private Entity _currentCustomer;

        private Gtk.Fixed fix;
        private Gtk.VBox mainVBox;
        private Gtk.VBox vboxCustomer;

        private Gtk.Label labelName;
        private Gtk.Label labelNameTitle;
        private Gtk.Label labelPhone1;
        private Gtk.Label labelPhone1Title;
        private Gtk.Label labelMobilePhone1;
        private Gtk.Label labelMobilePhone1Title;
        private Gtk.Label labelEmail;
        private Gtk.Label labelEmailTitle;
        private Gtk.Label labelLastVisit;
        private Gtk.Label labelLastVisitTitle;
        private Gtk.Label labelPoints;
        private Gtk.Label labelPointsTitle;
        private Gtk.Label labelBalance;
        private Gtk.Label labelBalanceTitle;
        private Gtk.Label labelBirthDate;
        private Gtk.Label labelBirthDateTile;

        private NotebookXD notebook;

        private Gtk.Label labelShowFromTitle;
        private XDctrDateCalendarWT entryFrom;
        private Gtk.Label labelShowToTitle;
        private XDctrDateCalendarWT entryTo;

        private XDctrButtonWT buttonFind;
        private XDctrButtonWT buttonClose;

        private DataGridList<DocumentBodyBE> datagridMov;
        /// <summary>
        /// A new list replaces this one on every search and is handed to the grid through
        /// ModifyList, so code that holds an earlier reference sees old results.
        /// </summary>
        private List<DocumentBodyBE> _listBodies;

        private DataGridList<AppointmentBE> datagridAppointment;
        private List<AppointmentBE> _listAppointment;

        /// <summary>
        /// Built in the constructor before MyBuild runs, because MyBuild reads the customer's
        /// points through it while making the header.
        /// </summary>
        private EntityPointsLedgerProvider ledgerProvider;

        /// <summary>
        /// This scaled size is used for the window request, the Fixed background and the main VBox,
        /// which makes the VBox cover the whole window.
        /// </summary>
        private int _formWidth = ViewUtils.scale(800);
        private int _formHeight = ViewUtils.scaleHeight(740);

        /// <summary>
        /// Used only by FillCategoriesAndStatus, and only when the shared scheduler lists are
        /// missing or empty.
        /// </summary>
        private SchedulerCrmProvider _providerSchedulerCrm = new SchedulerCrmProvider();
        private AppointmentProvider _providerAppointment = new AppointmentProvider(false);

        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TextView txtObs;
        /// <summary>
        /// Set only by ActivateKeyboard when a watched widget gains focus; while it is null,
        /// OpenKeyboard does nothing.
        /// </summary>
        private object currentFocusedObject;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonOk;
        private XDctrButtonWT buttonPrint;
        private Gtk.HBox hboxButtons;
        /// <summary>
        /// Has right gravity (left_gravity false) and starts at the end of the observations buffer;
        /// the template buttons move it to the new end and scroll to it.
        /// </summary>
        private Gtk.TextMark textMark;
        private EntityObsTemplateManager _obsManager;
        private XDctrButtonWT buttonText1;
        private XDctrButtonWT buttonText2;
        private XDctrButtonWT buttonText3;
        private EntityProvider _entityProvider;

        /// <summary>
        /// The order of steps matters: the lists and the ledger provider must exist before MyBuild,
        /// because the grids are built on the lists and the header reads points. txtObs exists only
        /// after MyBuild, and the first search needs the date pickers and grids that MyBuild
        /// creates.
        /// </summary>
        public CustomerHistoryUI(Gtk.Window parentWindow, Entity customer)
            : base(Gtk.WindowType.Toplevel)
        {
            _parentWindow = parentWindow;
            _currentCustomer = customer;

            _listBodies = new System.Collections.Generic.List<DocumentBodyBE>();
            ledgerProvider = new EntityPointsLedgerProvider(Db.CurrentDatabase);
            _obsManager = new EntityObsTemplateManager();
            _listAppointment = new List<AppointmentBE>();

            // Fills the shared scheduler status and category lists before any widget is made, so
            // they are already loaded when the appointment grid is built.
            FillCategoriesAndStatus();

            MyBuild();

            // The mark can only be made here, after MyBuild has created txtObs.
            textMark = txtObs.Buffer.CreateMark("end-mark", txtObs.Buffer.EndIter, false);
            // Runs the search once with the default one-month range so both grids have data on
            // open; the null sender and args are not read by the handler.
            OnButtonFindClicked(null, null);
        }
        /// <summary>
        /// Builds the whole widget tree. A Fixed fills the window and holds mainVBox at 0,0. Inside
        /// it, top to bottom: the customer header, the date filter row, the notebook and the close
        /// row. The values shown in the header are read once here, so they are not refreshed by a
        /// later search or save.
        /// </summary>
        private void MyBuild()
        {
            Name = "XRest.PointsConfigEditUI";
            Title = Language.Translate(20480);
            TypeHint = Gdk.WindowTypeHint.Utility;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            Modal = true;
            Decorated = false;
            BorderWidth = 3;
            Resizable = false;
            AllowGrow = false;

            TransientFor = _parentWindow;
            WidthRequest = _formWidth;
            HeightRequest = _formHeight;

            fix = new Gtk.Fixed();
            // The Fixed gets a background sized to the form, so the area behind mainVBox is
            // painted across the whole window.
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, _formWidth, _formHeight);
            this.Add(fix);

            mainVBox = new Gtk.VBox();
            mainVBox.Spacing = 6;
            mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            mainVBox.HeightRequest = _formHeight;
            mainVBox.WidthRequest = _formWidth;

            vboxCustomer = new Gtk.VBox();

            #region Identification of the client
            Gtk.HBox hboxName = new Gtk.HBox();

            // Each title label has a fixed width request and Xalign 0, so the values beside it
            // start at a steady place in each row.
            this.labelNameTitle = new Gtk.Label(Language.Translate(4235) + " :");
            this.labelNameTitle.Xalign = 0;
            this.labelNameTitle.WidthRequest = ViewUtils.scale(80);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelNameTitle, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelNameTitle, false, SkinUtilsUI.Font.FontSize.H2);
            hboxName.PackStart(this.labelNameTitle, false, false, 6);

            this.labelName = new Gtk.Label(_currentCustomer.Name);
            this.labelName.Xalign = 0;
            this.labelName.WidthRequest = ViewUtils.scale(350);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelName, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelName, true, SkinUtilsUI.Font.FontSize.H2);
            hboxName.PackStart(this.labelName, false, true, 6);

            vboxCustomer.PackStart(hboxName, false, false, 6);

            #endregion

            #region Contact information

            Gtk.HBox hboxContact = new Gtk.HBox();

            this.labelPhone1Title = new Gtk.Label(Language.Translate(4264) + " :");
            this.labelPhone1Title.Xalign = 0;
            this.labelPhone1Title.WidthRequest = ViewUtils.scale(80);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelPhone1Title, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelPhone1Title, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxContact.PackStart(this.labelPhone1Title, false, false, 6);

            this.labelPhone1 = new Gtk.Label(_currentCustomer.Phone1);
            this.labelPhone1.Xalign = 0;
            this.labelPhone1.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelPhone1, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelPhone1, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxContact.PackStart(this.labelPhone1, false, false, 6);

            this.labelMobilePhone1Title = new Gtk.Label(Language.Translate(4266) + " :");
            this.labelMobilePhone1Title.Xalign = 0;
            this.labelMobilePhone1Title.WidthRequest = ViewUtils.scale(90);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelMobilePhone1Title, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelMobilePhone1Title, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxContact.PackStart(this.labelMobilePhone1Title, false, false, 6);

            this.labelMobilePhone1 = new Gtk.Label(_currentCustomer.MobilePhone1);
            this.labelMobilePhone1.Xalign = 0;
            this.labelMobilePhone1.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelMobilePhone1, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelMobilePhone1, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxContact.PackStart(this.labelMobilePhone1, false, false, 6);

            this.labelEmailTitle = new Gtk.Label(Language.Translate(4267) + " :");
            this.labelEmailTitle.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scale(12).ToString()));
            this.labelEmailTitle.Xalign = 0;
            this.labelEmailTitle.WidthRequest = ViewUtils.scale(70);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelEmailTitle, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelEmailTitle, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxContact.PackStart(this.labelEmailTitle, false, false, 6);

            this.labelEmail = new Gtk.Label(_currentCustomer.Email1);
            this.labelEmail.Xalign = 0;
            this.labelEmail.WidthRequest = ViewUtils.scale(250);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelEmail, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelEmail, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxContact.PackStart(this.labelEmail, false, true, 6);

            vboxCustomer.PackStart(hboxContact, false, false, 6);

            #endregion

            #region Informaton

            Gtk.HBox hboxInformation = new Gtk.HBox();

            string text = "";
            this.labelLastVisitTitle = new Gtk.Label(Language.Translate(20481) + " :");
            this.labelLastVisitTitle.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scale(12).ToString()));
            this.labelLastVisitTitle.Xalign = 0;
            this.labelLastVisitTitle.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelLastVisitTitle, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelLastVisitTitle, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxInformation.PackStart(this.labelLastVisitTitle, false, false, 6);

            // DateTime.MinValue counts as "no purchase yet" and shows a translated text in place
            // of a date; any other value is shown as yyyy-MM-dd, for example 2023-04-07.
            if (_currentCustomer.LastPurchase == DateTime.MinValue)
            {
                text = Language.Translate(20482);
            }
            else
            {
                text = _currentCustomer.LastPurchase.ToString("yyyy-MM-dd");
            }
            this.labelLastVisit = new Gtk.Label(text);
            this.labelLastVisit.Xalign = 0;
            this.labelLastVisit.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelLastVisit, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelLastVisit, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxInformation.PackStart(this.labelLastVisit, false, true, 6);

            this.labelPointsTitle = new Gtk.Label(Language.Translate(33693) + " :");
            this.labelPointsTitle.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scale(12).ToString()));
            this.labelPointsTitle.Xalign = 0;
            this.labelPointsTitle.WidthRequest = ViewUtils.scale(70);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelPointsTitle, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelPointsTitle, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxInformation.PackStart(this.labelPointsTitle, false, false, 6);

            // Points are read as of the session date and time, not the clock. Math.Truncate drops
            // the fraction toward zero and N0 adds group separators, so 1234.9 is shown as 1,234
            // in a culture that groups with commas.
            decimal points = ledgerProvider.GetEntityPoints(_currentCustomer, Function.GetSessionDateTime());
            this.labelPoints = new Gtk.Label(Math.Truncate(points).ToString("N0"));
            this.labelPoints.Xalign = 0;
            this.labelPoints.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelPoints, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelPoints, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxInformation.PackStart(this.labelPoints, false, true, 6);

            this.labelBalanceTitle = new Gtk.Label(Language.Translate(106) + " :");
            this.labelBalanceTitle.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scale(12).ToString()));
            this.labelBalanceTitle.Xalign = 0;
            this.labelBalanceTitle.WidthRequest = ViewUtils.scale(70);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelBalanceTitle, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelBalanceTitle, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxInformation.PackStart(this.labelBalanceTitle, false, false, 6);

            _entityProvider = new EntityProvider();
            // The balance is rounded to the current currency's decimal places, with midpoint
            // values rounded away from zero: with 2 places, 10.125 becomes 10.13 and -10.125
            // becomes -10.13.
            int localBalanceDecimalPlaces = GlobalVars.GlobalActualCurrency.DecimalPlaces;
            decimal balance = 0;
            // The customer key is trimmed before the lookup, so keys stored with padding spaces
            // still match.
            balance = _entityProvider.GetCustomerBalance(_currentCustomer.KeyId.Trim());

            this.labelBalance = new Gtk.Label(Math.Round(balance, localBalanceDecimalPlaces, MidpointRounding.AwayFromZero).ToString());
            this.labelBalance.Xalign = 0;
            this.labelBalance.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelBalance, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelBalance, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hboxInformation.PackStart(this.labelBalance, false, true, 6);


            vboxCustomer.PackStart(hboxInformation, false, false, 6);

            Gtk.HBox hbox4 = new Gtk.HBox();

            this.labelBirthDateTile = new Gtk.Label(Language.Translate(31170) + " :");
            this.labelBirthDateTile.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scale(12).ToString()));
            this.labelBirthDateTile.Xalign = 0;
            this.labelBirthDateTile.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelBirthDateTile, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelBirthDateTile, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hbox4.PackStart(this.labelBirthDateTile, false, false, 6);

            if (_currentCustomer.DateOfBirth == DateTime.MinValue)
            {
                text = Language.Translate(20483);
            }
            else
            {
                text = _currentCustomer.DateOfBirth.ToString("yyyy-MM-dd");
            }
            this.labelBirthDate = new Gtk.Label(text);
            this.labelBirthDate.Xalign = 0;
            this.labelBirthDate.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelBirthDate, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelBirthDate, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            hbox4.PackStart(this.labelBirthDate, false, true, 6);

            vboxCustomer.PackStart(hbox4, false, false, 6);

            #endregion

            mainVBox.PackStart(vboxCustomer, false, false, 6);

            #region Filter Info

            VBox filterVBox = new VBox();
            Gtk.HBox filterHBox = new Gtk.HBox();
            labelShowFromTitle = new Gtk.Label(Language.Translate(20484));
            labelShowFromTitle.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFontColor(this.labelShowFromTitle, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelShowFromTitle, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            filterHBox.PackStart(this.labelShowFromTitle, false, false, 6);

            entryFrom = new XDctrDateCalendarWT();
            // The default range runs from one month before now up to now. Both values include the
            // current time of day.
            entryFrom.Value = DateTime.Now.AddMonths(-1);
            filterHBox.PackStart(entryFrom, false, false, 6);

            labelShowToTitle = new Gtk.Label(Language.Translate(5072) + " :");
            labelShowToTitle.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFontColor(this.labelShowToTitle, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelShowToTitle, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            filterHBox.PackStart(labelShowToTitle, false, false, 6);

            entryTo = new XDctrDateCalendarWT();
            entryTo.Value = DateTime.Now;
            filterHBox.PackStart(entryTo, false, false, 6);

            buttonFind = new XDctrButtonWT(ButtonType.Search);
            // The same handler the constructor calls, so a click reloads both grids from the dates
            // now in the pickers.
            buttonFind.ButtonClicked += OnButtonFindClicked;
            filterHBox.PackStart(buttonFind, false, false, 6);

            filterVBox.PackStart(filterHBox, false, false, 6);
            mainVBox.PackStart(filterVBox, false, false, 6);

            #endregion

            this.notebook = new NotebookXD();
            this.notebook.Name = "notebook";

            #region Account of movements

            VBox vbox1 = new VBox();
            // Each column string joins a translated header with a bound property of
            // DocumentBodyBE, an alignment and a width, all separated by commas. The grid starts
            // on the list made in the constructor and is given new lists by FillGridInformation.
            datagridMov = new DataGridList<DocumentBodyBE>(_listBodies,
                 new string[]{
                    Language.Translate(10151) + ",CreationDateHolder,left,150",
                    Language.Translate(10325) + ",CreationUserId,right,50",
                    Language.Translate(14043) + ",ItemKeyId,left,100",
                    Language.Translate(70) + ",ItemDescription,left,250",
                    Language.Translate(61) + ",RetailPriceHolder,right,150"});

            vbox1.PackStart(this.datagridMov, true, true, 6);
            this.notebook.AddNewTab(Language.Translate(20485), null, vbox1);

            #endregion

            #region Appointments

            VBox vbox2 = new VBox();
            // Same column format as the movements grid; the status and label columns show holder
            // properties of AppointmentBE.
            datagridAppointment = new DataGridList<AppointmentBE>(_listAppointment,
                new string[] {
                    Language.Translate(10325) + ",UserName,left,120",
                    Language.Translate(14529) + ",StartTimeHolder,left,120",
                    Language.Translate(14530) + ",EndTimeHolder,left,120",
                    Language.Translate(70) + ",Subject,left,220",
                    Language.Translate(14544) + ",StatusHolder,left,80",
                    Language.Translate(30538) + ",LabelHolder,left,80"});



            vbox2.PackStart(this.datagridAppointment, true, true, 6);
            this.notebook.AddNewTab(Language.Translate(20486), null, vbox2);
            #endregion

            #region Observations
            VBox vbox3 = new VBox();

            GtkScrolledWindow = new Gtk.ScrolledWindow();
            GtkScrolledWindow.Name = "GtkScrolledWindow";
            GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
            GtkScrolledWindow.BorderWidth = 5;

            txtObs = new Gtk.TextView();
            txtObs.CanFocus = true;
            txtObs.Name = "txtContent";
            // The text is loaded from the entity once. Edits stay only in the buffer until the OK
            // button copies them back and saves.
            txtObs.Buffer.Text = _currentCustomer.Obs;
            // Focus on the text view is what enables the keyboard button and records the text view
            // as the target for OpenKeyboard.
            txtObs.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
            
            GtkScrolledWindow.Add(txtObs);

            vbox3.PackStart(GtkScrolledWindow, true, true, 6);

            hboxButtons = new Gtk.HBox();
            hboxButtons.HeightRequest = 40;

            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            keyboardButton.Clicked += OpenKeyboard;
            keyboardButton.HeightRequest = 40;
            hboxButtons.PackStart(keyboardButton, false, false, 3);

            // Each of the three template slots gets a button only when the slot is non-null and
            // has UseTemplate set. Indexes 0 to 2 are read directly, so the shared template array
            // must have at least three elements.
            if (MainWindow.GlobalEntityObsTemplate[0] !=null && MainWindow.GlobalEntityObsTemplate[0].UseTemplate)
            {
                buttonText1 = new XDctrButtonWT(ButtonType.Generic);
                buttonText1.Text = MainWindow.GlobalEntityObsTemplate[0].ButtonDescription;
                buttonText1.HeightRequest = 40;
                buttonText1.Clicked += OnButtonText1Clicked;
                hboxButtons.PackStart(buttonText1, false, false, 3);
            }

            if (MainWindow.GlobalEntityObsTemplate[1] != null && MainWindow.GlobalEntityObsTemplate[1].UseTemplate)
            {
                buttonText2 = new XDctrButtonWT(ButtonType.Generic);
                buttonText2.Text = MainWindow.GlobalEntityObsTemplate[1].ButtonDescription;
                buttonText2.HeightRequest = 40;
                buttonText2.Clicked += OnButtonText2Clicked;
                hboxButtons.PackStart(buttonText2, false, false, 3);
            }

            if (MainWindow.GlobalEntityObsTemplate[2] != null && MainWindow.GlobalEntityObsTemplate[2].UseTemplate)
            {
                buttonText3 = new XDctrButtonWT(ButtonType.Generic);
                buttonText3.Text = MainWindow.GlobalEntityObsTemplate[2].ButtonDescription;
                buttonText3.HeightRequest = 40;
                buttonText3.Clicked += OnButtonText3Clicked;
                hboxButtons.PackStart(buttonText3, false, false, 3);
            }

            // PackEnd puts the first packed child at the far right, so OK ends up rightmost with
            // Print to its left.
            buttonOk = new XDctrButtonWT(ButtonType.Ok);
            buttonOk.HeightRequest = 40;
            buttonOk.Clicked += OnButtonObsOkClicked;
            hboxButtons.PackEnd(buttonOk, false, false, 3);

            buttonPrint = new XDctrButtonWT(ButtonType.Print);
            buttonPrint.HeightRequest = 40;
            buttonPrint.Clicked += OnButtonPrintClicked;
            hboxButtons.PackEnd(buttonPrint, false, false, 6);

            vbox3.PackStart(hboxButtons, false, false, 6);

            this.notebook.AddNewTab(Language.Translate(827), null, vbox3);
            #endregion

            mainVBox.PackStart(notebook, true, true, 6);

            Gtk.HBox hboxButtonOFFSystem = new Gtk.HBox();
            this.buttonClose = new XDctrButtonWT(ButtonType.Exit);
            // Closing destroys the window without saving; observation edits not confirmed with OK
            // are lost.
            this.buttonClose.ButtonClicked += delegate(object a, EventArgs b)
                    {
                        this.Destroy();
                    };
            // An empty Fixed that expands fills the free width and pushes the close button to the
            // right edge.
            hboxButtonOFFSystem.PackStart(new Fixed(), true, true, 6);
            hboxButtonOFFSystem.PackStart(this.buttonClose, false, false, 6);
            mainVBox.PackStart(hboxButtonOFFSystem, false, false, 6);


            fix.Put(mainVBox, 0, 0);

            this.ShowAll();
        }

        /// <summary>
        /// Prints only the selected text if there is a selection, otherwise the whole buffer. The
        /// printed customer is the shared GlobalVars.GlobalCustomer together with the current
        /// employee number.
        /// </summary>
        protected void OnButtonPrintClicked(XDctrButtonWT button)
        {
            String text = "";
            TextIter start, end;
            // GetSelectionBounds returns false when nothing is selected, and then the whole buffer
            // text is used.
            if (txtObs.Buffer.GetSelectionBounds(out start, out end))
            {
                text = txtObs.Buffer.GetText(start, end, true);
            }
            else
            {
                text = txtObs.Buffer.Text;
            }

            // Empty text, whether from an empty buffer or a selection that yields nothing, shows a
            // warning and prints nothing.
            if (string.IsNullOrEmpty(text))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20487));
                return;
            }

            XCPrintSystem.PrintOBS(GlobalVars.GlobalEmployeeNumber, GlobalVars.GlobalCustomer, text);
        }

        /// <summary>
        /// Reloads document lines first and then appointments. Both read entryFrom and entryTo, so
        /// they always use the same range.
        /// </summary>
        private void OnButtonFindClicked(object sender, EventArgs args)
        {
            FillGridInformation();
            FillAppointments();
        }

        /// <summary>
        /// Copies the buffer into the customer's Obs and saves it. Other parts of the program are
        /// notified only when Save returns true; if the save fails, the in-memory entity keeps the
        /// new text anyway.
        /// </summary>
        private void OnButtonObsOkClicked(XDctrButtonWT button)
        {
            _currentCustomer.Obs = txtObs.Buffer.Text;
            EntityProvider entityProvider = new EntityProvider();

            if (entityProvider.Save(_currentCustomer, false))
            {
                DataOperationsManager.OnUpdate(_currentCustomer);
            }
        }

        /// <summary>
        /// Assigning Buffer.Text replaces the whole buffer, so the mark is moved to the new end by
        /// hand before scrolling. ScrollToMark with use_align false scrolls only as far as needed
        /// to bring the end into view.
        /// </summary>
        private void OnButtonText1Clicked(XDctrButtonWT button)
        {
            if (MainWindow.GlobalEntityObsTemplate[0] != null)
            {
                // The template string is first turned into text by the manager and then filled in
                // by BuildText with this window as context. The result is added to the end of what
                // is already there.
                txtObs.Buffer.Text += Util.StringParameters.BuildText(this, _obsManager.GetStringFromTemplate(MainWindow.GlobalEntityObsTemplate[0].TemplateString));
            }
            TextIter textIter = txtObs.Buffer.EndIter;
            txtObs.Buffer.MoveMark(this.textMark, textIter);
            txtObs.ScrollToMark(textMark, 0.0, false, 0.0, 0.0);
        }

        /// <summary>
        /// Same steps as the first template button, for slot 1.
        /// </summary>
        private void OnButtonText2Clicked(XDctrButtonWT button)
        {
            if (MainWindow.GlobalEntityObsTemplate[1] != null)
            {
                txtObs.Buffer.Text += Util.StringParameters.BuildText(this, _obsManager.GetStringFromTemplate(MainWindow.GlobalEntityObsTemplate[1].TemplateString));
            }
            TextIter textIter = txtObs.Buffer.EndIter;
            txtObs.Buffer.MoveMark(this.textMark, textIter);
            txtObs.ScrollToMark(textMark, 0.0, false, 0.0, 0.0);
        }

        /// <summary>
        /// Same steps as the first template button, for slot 2.
        /// </summary>
        private void OnButtonText3Clicked(XDctrButtonWT button)
        {
            if (MainWindow.GlobalEntityObsTemplate[2] != null)
            {
                txtObs.Buffer.Text += Util.StringParameters.BuildText(this, _obsManager.GetStringFromTemplate(MainWindow.GlobalEntityObsTemplate[2].TemplateString));
            }
            TextIter textIter = txtObs.Buffer.EndIter;
            txtObs.Buffer.MoveMark(this.textMark, textIter);
            txtObs.ScrollToMark(textMark, 0.0, false, 0.0, 0.0);
        }

        /// <summary>
        /// Asks for the document lines of this customer only, by setting the entity range to the
        /// same key at both ends. Only documents between the two picker dates are returned, using
        /// the day-based date filter.
        /// </summary>
        public void FillGridInformation()
        {
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria();
            criteria.InitialDate = entryFrom.Value;
            criteria.FinalDate = entryTo.Value;
            criteria.InitialEntity = _currentCustomer.KeyId;
            criteria.FinalEntity = _currentCustomer.KeyId;
            criteria.DateFilterCriteria = DateFilterCriteria.Set_day;

            SalesDocumentProvider provider = new SalesDocumentProvider();
            // The provider returns a new list. ModifyList must come before ReConnectData so the
            // grid rebinds to the new rows and not the old ones.
            _listBodies = provider.GetAllDayDocumentBody("DocumentsBodys", criteria);
            datagridMov.ModifyList(_listBodies);
            datagridMov.ReConnectData();


        }

        

        public void FillAppointments()
        {
            // Uses the same customer key and picker dates as the movements search, and then
            // rebinds the grid the same way.
            _listAppointment = _providerAppointment.GetEntityAppointments(_currentCustomer.KeyId, entryFrom.Value, entryTo.Value);
            datagridAppointment.ModifyList(_listAppointment);
            datagridAppointment.ReConnectData();
        }

        /// <summary>
        /// Works on process-wide lists, so the database is read only once while they stay filled,
        /// and every window after that reuses them.
        /// </summary>
        private void FillCategoriesAndStatus()
        {
            // Reloads only when the list is missing or empty; a list that already has entries is
            // kept as it is.
            if (GlobalVars.GlobalSchedulerStateList == null || GlobalVars.GlobalSchedulerStateList.Count < 1)
            {
                GlobalVars.GlobalSchedulerStateList = _providerSchedulerCrm.GetAll<SchedulerCrmStatusesBE>();
            }

            // If the database gave no rows, five built-in statuses with SchedulerId 0 to 4 are
            // used. CrmId -1 marks them as having no CRM match.
            if (GlobalVars.GlobalSchedulerStateList.Count < 1)
            {
                GlobalVars.GlobalSchedulerStateList = new List<SchedulerCrmStatusesBE>()
                {
                    new SchedulerCrmStatusesBE(){ SchedulerId = 0, DisplayName = Language.Translate(37342), CrmId = -1},
                    new SchedulerCrmStatusesBE(){ SchedulerId = 1, DisplayName = Language.Translate(37343), CrmId = -1},
                    new SchedulerCrmStatusesBE(){ SchedulerId = 2, DisplayName = Language.Translate(37344), CrmId = -1},
                    new SchedulerCrmStatusesBE(){ SchedulerId = 3, DisplayName = Language.Translate(37345), CrmId = -1},
                    new SchedulerCrmStatusesBE(){ SchedulerId = 4, DisplayName = Language.Translate(37346), CrmId = -1},
                };
            }

            // The same load-once rule applies to categories.
            if (GlobalVars.GlobalSchedulerCategoryList == null || GlobalVars.GlobalSchedulerCategoryList.Count < 1)
            {
                GlobalVars.GlobalSchedulerCategoryList = _providerSchedulerCrm.GetAll<SchedulerCrmCategoriesBE>();
            }

            // The built-in category fallback has eleven entries, SchedulerId 0 to 10, each with
            // CrmId -1.
            if (GlobalVars.GlobalSchedulerCategoryList.Count < 1)
            {
                GlobalVars.GlobalSchedulerCategoryList = new List<SchedulerCrmCategoriesBE>()
                {
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 0, DisplayName = Language.Translate(36998), CrmId = -1},
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 1, DisplayName = Language.Translate(36999), CrmId = -1},
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 2, DisplayName = Language.Translate(37000), CrmId = -1},
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 3, DisplayName = Language.Translate(37001), CrmId = -1},
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 4, DisplayName = Language.Translate(37002), CrmId = -1},
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 5, DisplayName = Language.Translate(37003), CrmId = -1},
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 6, DisplayName = Language.Translate(37004), CrmId = -1},
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 7, DisplayName = Language.Translate(37005), CrmId = -1},
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 8, DisplayName = Language.Translate(37006), CrmId = -1},
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 9, DisplayName = Language.Translate(37007), CrmId = -1},
                    new SchedulerCrmCategoriesBE(){ SchedulerId = 10, DisplayName = Language.Translate(37008), CrmId = -1},
                };
            }
        }

        #region Keyboard
        /// <summary>
        /// Opens the on-screen keyboard for the widget recorded by ActivateKeyboard. The type
        /// checks need an exact match, so a subclass of EntryXD or of TextView matches neither
        /// branch and nothing opens.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD currentEntry = (EntryXD)currentFocusedObject;
                    Gtk.Entry entry = currentFocusedObject as Gtk.Entry;
                    // The keyboard is given the entry by reference, and then the window is shown
                    // again with ShowAll.
                    var keyboard = new KeyboardWT(this, ref entry, false, true);
                    this.ShowAll();
                }
                else if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
                {
                    Gtk.TextView currentTextView = (Gtk.TextView)currentFocusedObject;
                    // The observations view itself is passed by reference, not the recorded focus
                    // object, and the keyboard window is made modal.
                    var keyboard = new KeyboardWT(this, ref txtObs, false, true);
                    keyboard.Modal = true;
                }
            }
        }

        /// <summary>
        /// Disables the keyboard button first and then enables it again only if the sender is
        /// exactly an EntryXD or a Gtk.TextView that has focus. A sender of any other type leaves
        /// the button disabled and keeps the previous currentFocusedObject.
        /// </summary>
        protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;
            if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
            if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
        }
        #endregion
    }
}
