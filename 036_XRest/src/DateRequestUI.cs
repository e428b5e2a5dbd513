/*
 * Shows a borderless, modal dialog that asks for a start and end date, plus start and end times
 * when the hour filter is on. It then either opens a report window chosen by report type or raises
 * Executed with the chosen range. Both constructors build almost the same widget tree of Fixed,
 * boxes, labels and pickers. They differ in what the process button does. The report-type
 * constructor wires HandleBtProcessClicked. The other constructor attaches an inline handler that
 * combines the date and hour pickers into DateTime values. Every exit path destroys and disposes
 * the window.
 */
using System;
using Gtk;
using io = RalnoRa.Utils;
using util = RalnoRa.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace XRest
{
    /// <summary>
    /// A top-level Gtk window configured as a dialog. Callers pass the parent window so that it
    /// stays on top and centred, and they read the result only through Executed or through the
    /// report window that gets opened.
    /// </summary>
    public class DateRequestUI : Window
    {
        private Fixed _MainFixed;
        private XDctrDateCalendarWT _DCBInicialDate;
        private XDctrDateCalendarWT _DCBFinalDate;
        private HourPickerXD _inicialHourPicker;
        private HourPickerXD _finalHourPicker;
        private XDctrButtonWT BtProcess;
        private XDctrButtonWT BtCancel;
        /// <summary>
        /// Set only by the report-type constructor, after ShowAll. HandleBtProcessClicked switches
        /// on it to pick which report window to open.
        /// </summary>
        ReportType _ReportType;
        /// <summary>
        /// Kept only by the report-type constructor, where it becomes the owner of the report
        /// window that is opened. The other constructor leaves it null.
        /// </summary>
        Gtk.Window _parent;
        public delegate void ExecuteButtonClickedEventHandler(DateTime InicialDate, DateTime FinalDate);
        /// <summary>
        /// Raised only by the inline process handler of the constructor without a report type.
        /// Subscribers receive the start and end as full DateTime values.
        /// </summary>
        public event ExecuteButtonClickedEventHandler Executed;

        /// <summary>
        /// Base sizes go through the scaling helpers so that the dialog keeps its proportions on
        /// other screen densities. The width is narrowed later when no hour column is shown.
        /// </summary>
        private int width = io.ViewUtils.scale(525);
        private int height = util.ViewUtils.scaleHeight(180);

        /// <summary>
        /// Builds the dialog for a known report type. Clicking process opens that report for the
        /// chosen dates, and Executed is not raised.
        /// </summary>
        public DateRequestUI(Gtk.Window parent, ReportType ReportType, DateTime InicialDate, DateTime FinalDate, bool hourFilter = false) : base(WindowType.Toplevel)
        {
            WindowPosition = WindowPosition.CenterAlways;
            Decorated = false;
            AllowGrow = false;
            // Without the hour column the width drops from 525 to 300 units before scaling, which
            // leaves room only for the date column.
            if(!hourFilter)
                width -= io.ViewUtils.scale(225);
            WidthRequest = width;
            HeightRequest = height;
            Modal = true;
            // Modal together with TransientFor keeps the dialog above the parent and blocks input
            // to it until the dialog is destroyed.
            TransientFor = parent;
            _parent = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            _MainFixed = new Fixed();
            this.Add(_MainFixed);
            // The background is painted with the final width and height, so it must run after the
            // hour-filter width adjustment.
            SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, width, height);

            VBox Main = new VBox(false, util.ViewUtils.scaleHeight(15));
            Main.BorderWidth = (uint)util.ViewUtils.scaleHeight(10);
            Main.WidthRequest = width;
            Main.HeightRequest = height;
            // Main is placed at the origin of the Fixed and sized to the whole window. All rows
            // therefore live inside its 10-unit border and 15-unit spacing.
            _MainFixed.Put(Main, 0, 0);

            HBox DateHbox = new HBox(false, 6);
            Main.PackStart(DateHbox, true, true, 0);

            VBox VboxDate = new VBox(false, 6);
            DateHbox.PackStart(VboxDate, true, true, 0);

            HBox HINI = new HBox(false, 6);
            // The 10-pixel padding on the start row separates it from the end row. The hour column
            // repeats the same padding so that the two columns line up.
            VboxDate.PackStart(HINI, true, true, 10);

            Label LabelINI = new Label(Language.Translate(10369));
            LabelINI.Xalign = 0F;
            LabelINI.WidthRequest = 90;
            SkinUtilsUI.Font.SetLabelFont(LabelINI);
            HINI.PackStart(LabelINI, false, false, 0);

            _DCBInicialDate = new XDctrDateCalendarWT();
            _DCBInicialDate.Value = InicialDate;
            _DCBInicialDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
            HINI.PackStart(_DCBInicialDate, true, true, 0);

            HBox HEND = new HBox(false, 6);
            VboxDate.PackStart(HEND, true, true, 0);

            Label LabelEND = new Label(Language.Translate(10370));
            LabelEND.Xalign = 0F;
            LabelEND.WidthRequest = 90;
            SkinUtilsUI.Font.SetLabelFont(LabelEND);
            HEND.PackStart(LabelEND, false, false, 0);

            _DCBFinalDate = new XDctrDateCalendarWT();
            _DCBFinalDate.Value = FinalDate;
            _DCBFinalDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
            HEND.PackStart(_DCBFinalDate, true, true, 0);

            // The hour column and its separator are added only when the hour filter is requested.
            // When they are skipped, both hour picker fields stay null.
            if(hourFilter)
            {
                DateHbox.PackStart(new VSeparator(), false, false, 0);
                VBox VboxHour = new VBox(false, 6);
                DateHbox.PackStart(VboxHour, true, true, 0);

                HBox HboxHourINI = new HBox(false, 6);
                VboxHour.PackStart(HboxHourINI, true, true, 10);

                Label LabelHourINI = new Label(Language.Translate(33076));
                LabelHourINI.Xalign = 0F;
                LabelHourINI.WidthRequest = 90;
                SkinUtilsUI.Font.SetLabelFont(LabelHourINI);
                HboxHourINI.PackStart(LabelHourINI, false, false, 0);

                _inicialHourPicker = new HourPickerXD();
                HboxHourINI.PackStart(_inicialHourPicker, true, true, 0);

                HBox HboxHourEND = new HBox(false, 6);
                VboxHour.PackStart(HboxHourEND, true, true, 0);

                Label LabelHourEND = new Label(Language.Translate(33077));
                LabelHourEND.Xalign = 0F;
                LabelHourEND.WidthRequest = 90;
                SkinUtilsUI.Font.SetLabelFont(LabelHourEND);
                HboxHourEND.PackStart(LabelHourEND, false, false, 0);

                _finalHourPicker = new HourPickerXD();
                HboxHourEND.PackStart(_finalHourPicker, true, true, 0);
            }

            HBox HbuttonBox = new HBox(false, 6);
            Main.PackStart(HbuttonBox, false, false, 0);

            // An empty Fixed that expands to fill the free space, pushing the process and cancel
            // buttons to the right edge.
            HbuttonBox.PackStart(new Fixed(), true, true, 0);

            BtProcess = new XDctrButtonWT();
            BtProcess.HeightRequest = util.ViewUtils.scaleHeight(40);
            BtProcess.WidthRequest = io.ViewUtils.scale(90);
            BtProcess.Text = util.Localization.Language.Translate(10368);
            // In this constructor the click goes to HandleBtProcessClicked, which opens a report
            // window instead of raising Executed.
            BtProcess.Clicked += HandleBtProcessClicked;
            HbuttonBox.PackStart(BtProcess, false, false, 0);

            BtCancel = new XDctrButtonWT(ButtonType.Danger);
            BtCancel.HeightRequest = util.ViewUtils.scaleHeight(40);
            BtCancel.WidthRequest = io.ViewUtils.scale(120);
            BtCancel.Clicked += HandleBtCancelClicked;
            HbuttonBox.PackStart(BtCancel, false, false, 0);

            this.ShowAll();
            _ReportType = ReportType;
        }

        /// <summary>
        /// Builds the dialog without a report type. The caller subscribes to Executed to get the
        /// range, and _ReportType and _parent are left at their defaults.
        /// </summary>
        public DateRequestUI(Gtk.Window parent, DateTime InicialDate, DateTime FinalDate, bool hourFilter = false) : base(WindowType.Toplevel)
        {
            WindowPosition = WindowPosition.CenterAlways;
            Decorated = false;
            AllowGrow = false;
            if(!hourFilter)
                width -= io.ViewUtils.scale(225);
            WidthRequest = width;
            HeightRequest = height;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            _MainFixed = new Fixed();
            this.Add(_MainFixed);
            SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, width, height);

            VBox Main = new VBox(false, util.ViewUtils.scaleHeight(15));
            Main.BorderWidth = (uint)util.ViewUtils.scaleHeight(10);
            Main.WidthRequest = width;
            Main.HeightRequest = height;
            _MainFixed.Put(Main, 0, 0);

            HBox DateHbox = new HBox(false, 6);
            Main.PackStart(DateHbox, true, true, 0);

            VBox VboxDate = new VBox(false, 6);
            DateHbox.PackStart(VboxDate, true, true, 0);

            HBox HINI = new HBox(false, 6);
            VboxDate.PackStart(HINI, true, true, 10);

            Label LabelINI = new Label(Language.Translate(10369));
            LabelINI.Xalign = 0F;
            LabelINI.WidthRequest = 90;
            SkinUtilsUI.Font.SetLabelFont(LabelINI);
            HINI.PackStart(LabelINI, false, false, 0);

            _DCBInicialDate = new XDctrDateCalendarWT();
            _DCBInicialDate.Value = InicialDate;
            _DCBInicialDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
            HINI.PackStart(_DCBInicialDate, true, true, 0);

            HBox HEND = new HBox(false, 6);
            VboxDate.PackStart(HEND, true, true, 0);

            Label LabelEND = new Label(Language.Translate(10370));
            LabelEND.Xalign = 0F;
            LabelEND.WidthRequest = 90;
            SkinUtilsUI.Font.SetLabelFont(LabelEND);
            HEND.PackStart(LabelEND, false, false, 0);

            _DCBFinalDate = new XDctrDateCalendarWT();
            _DCBFinalDate.Value = FinalDate;
            _DCBFinalDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
            HEND.PackStart(_DCBFinalDate, true, true, 0);

            if(hourFilter)
            {
                DateHbox.PackStart(new VSeparator(), false, false, 0);
                VBox VboxHour = new VBox(false, 6);
                DateHbox.PackStart(VboxHour, true, true, 0);

                HBox HboxHourINI = new HBox(false, 6);
                VboxHour.PackStart(HboxHourINI, true, true, 10);

                Label LabelHourINI = new Label(Language.Translate(33076));
                LabelHourINI.Xalign = 0F;
                LabelHourINI.WidthRequest = 90;
                SkinUtilsUI.Font.SetLabelFont(LabelHourINI);
                HboxHourINI.PackStart(LabelHourINI, false, false, 0);

                _inicialHourPicker = new HourPickerXD();
                // The hour pickers are seeded from the same DateTime arguments as the calendars,
                // so the time parts of InicialDate and FinalDate show up as the initial hours.
                _inicialHourPicker.Value = InicialDate;
                HboxHourINI.PackStart(_inicialHourPicker, true, true, 0);

                HBox HboxHourEND = new HBox(false, 6);
                VboxHour.PackStart(HboxHourEND, true, true, 0);

                Label LabelHourEND = new Label(Language.Translate(33077));
                LabelHourEND.Xalign = 0F;
                LabelHourEND.WidthRequest = 90;
                SkinUtilsUI.Font.SetLabelFont(LabelHourEND);
                HboxHourEND.PackStart(LabelHourEND, false, false, 0);

                _finalHourPicker = new HourPickerXD();
                _finalHourPicker.Value = FinalDate;
                HboxHourEND.PackStart(_finalHourPicker, true, true, 0);
            }

            HBox HbuttonBox = new HBox(false, 6);
            Main.PackStart(HbuttonBox, false, false, 0);

            HbuttonBox.PackStart(new Fixed(), true, true, 0);

            BtProcess = new XDctrButtonWT();
            BtProcess.HeightRequest = util.ViewUtils.scaleHeight(40);
            BtProcess.WidthRequest = io.ViewUtils.scale(90);
            BtProcess.Text = util.Localization.Language.Translate(10368);
            // Closes the dialog first. Then, if there is any subscriber, it reads the values from
            // the picker fields and raises Executed once.
            BtProcess.Clicked += delegate
            {
                this.Destroy();
                this.Dispose();

                if (this.Executed != null) {
                    // Both pickers are non-null only when the hour filter was requested. In that
                    // case the date comes from the calendar and the time from the picker. For
                    // example, a calendar day combined with a picker reading 14:30:00 gives that
                    // day at 14:30:00.
                    if(_inicialHourPicker != null && _finalHourPicker != null) {
                        this.Executed(new DateTime(_DCBInicialDate.Value.Year, _DCBInicialDate.Value.Month, _DCBInicialDate.Value.Day, _inicialHourPicker.Value.Hour, _inicialHourPicker.Value.Minute, _inicialHourPicker.Value.Second),
                                        new DateTime(_DCBFinalDate.Value.Year, _DCBFinalDate.Value.Month, _DCBFinalDate.Value.Day, _finalHourPicker.Value.Hour, _finalHourPicker.Value.Minute, _finalHourPicker.Value.Second));
                    }
                    else {
                        // Without hour pickers both bounds are set to midnight. The end value is
                        // therefore the start of the chosen final day, not its end.
                        this.Executed(new DateTime(_DCBInicialDate.Value.Year, _DCBInicialDate.Value.Month, _DCBInicialDate.Value.Day, 0, 0, 0),
                                        new DateTime(_DCBFinalDate.Value.Year, _DCBFinalDate.Value.Month, _DCBFinalDate.Value.Day, 0, 0, 0));
                    }
                }
            };
            HbuttonBox.PackStart(BtProcess, false, false, 0);

            BtCancel = new XDctrButtonWT(ButtonType.Danger);
            BtCancel.HeightRequest = util.ViewUtils.scaleHeight(40);
            BtCancel.WidthRequest = io.ViewUtils.scale(120);
            BtCancel.Clicked += HandleBtCancelClicked;
            HbuttonBox.PackStart(BtCancel, false, false, 0);

            this.ShowAll();
        }

        /// <summary>
        /// Passes the calendar values straight to the report window for the stored report type.
        /// Each report window is shown with the dialog's parent as its owner.
        /// </summary>
        protected void HandleBtProcessClicked(XDctrButtonWT sender)
        {
            switch (_ReportType)
            {
                case ReportType.InvoiceResume:
                    InvoiceResumeUI pdfResume = new InvoiceResumeUI(_parent, _DCBInicialDate.Value, _DCBFinalDate.Value)
                    {
                        WindowPosition = WindowPosition.CenterAlways
                    };
                    pdfResume.Show();
                    break;

                case ReportType.TotalInvoices:
                    TotalInvoicesDG totalDG = new TotalInvoicesDG(_parent, _DCBInicialDate.Value, _DCBFinalDate.Value);
                    totalDG.ShowAll();
                    break;

                case ReportType.TotalMoviments:
                    TotalMovementsDG movementDG = new TotalMovementsDG(_parent, _DCBInicialDate.Value, _DCBFinalDate.Value);
                    movementDG.ShowAll();
                    break;

                case ReportType.MovAnul:
                    // The boolean flag is passed through as given, and its meaning belongs to
                    // AnnulledMovementsDG.
                    AnnulledMovementsDG anuladosDG = new AnnulledMovementsDG(_parent, false, _DCBInicialDate.Value, _DCBFinalDate.Value);
                    anuladosDG.ShowAll();
                    break;

                case ReportType.ProfitReport:
                    ProfitReportDG profitTotalDG = new ProfitReportDG(_parent, _DCBInicialDate.Value, _DCBFinalDate.Value);
                    profitTotalDG.ShowAll();
                    break;

                // Any other report type opens nothing, and the dialog still closes below.
                default:
                    break;
            }

            // The dialog closes after the report window has been created and shown, so the dates
            // have already been read when it goes away.
            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Closes the dialog without raising Executed or opening a report, so the caller gets no
        /// range back.
        /// </summary>
        protected void HandleBtCancelClicked(XDctrButtonWT sender)
        {
            this.Destroy();
            this.Dispose();
        }
    }
}
