/*
 * Utility window where the user schedules a task that updates item taxes, with a description, an
 * execution date and a notify flag. OK validates the input, builds an UpdateItemsTaxesTask with a
 * fresh Guid and NotExecuted status, saves it through the AppTaskProvider and destroys the window.
 * Exit destroys it with Canceled set. The public Canceled and LastGuid fields carry the outcome
 * for the code that opened the window. Focused entries are recorded so the keyboard button can
 * open an on-screen keyboard for them.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using HollyLibrary;
using RalnoRa.Entities;

namespace XRest
{
    public class UpdateItemsTaxesTaskUI : Window
    {
        private Window _parentWindow;

        private AppTaskProvider<UpdateItemsTaxesTask> _appTaskProvider;

        private Fixed fix;
        private VBox mainVBox;
        private EntryXD entryDescription;
        private HDateEdit comboDate;
        private CheckButton checkNotify;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonOk;
        private XDctrButtonWT buttonExit;
        private Label labelTitle;
        private object currentFocusedObject;

        /// <summary>
        /// Both sizes are scaled through ViewUtils. The window, its background panel and the main
        /// VBox all use them, so they stay the same size on any display.
        /// </summary>
        private int formWidth = ViewUtils.scale(400);
        private int formHeight = ViewUtils.scaleHeight(250);

        /// <summary>
        /// Set to true only by the Exit button; it stays false after a successful OK.
        /// </summary>
        public bool Canceled;
        /// <summary>
        /// Holds the Guid of the task built by OK. Exit resets it to Guid.Empty.
        /// </summary>
        public Guid LastGuid = Guid.Empty;
        public UpdateItemsTaxesTaskUI(Window parent) : base(WindowType.Toplevel)
        {
            _parentWindow = parent;

            _appTaskProvider = new AppTaskProvider<UpdateItemsTaxesTask>();

            MyBuild();
        }

        public void MyBuild()
        {
            Name = "XRest.UpdateItemsTaxesTaskUI";
            Title = Language.Translate(35789);
            TypeHint = Gdk.WindowTypeHint.Utility;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            Decorated = false;
            BorderWidth = 3;
            Resizable = false;
            AllowGrow = false;
            TransientFor = _parentWindow;

            WidthRequest = formWidth;
            HeightRequest = formHeight;
            fix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, formWidth, formHeight);
            Add(fix);

            mainVBox = new VBox();
            mainVBox.Spacing = 6;
            mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            mainVBox.HeightRequest = formHeight;
            mainVBox.WidthRequest = formWidth;

            labelTitle = new Label(Language.Translate(35789));
            SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);
            mainVBox.PackStart(labelTitle, false, true, 6);

            HBox hboxDescription = new HBox();

            Label labelDescription = new Label(Language.Translate(70) + " :");
            labelDescription.Xalign = 0;
            labelDescription.WidthRequest = 80;
            SkinUtilsUI.Font.SetLabelFont(labelDescription, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            hboxDescription.PackStart(labelDescription, false, false, 6);

            entryDescription = new EntryXD();
            entryDescription.MaxLength = 100;
            entryDescription.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            hboxDescription.PackStart(entryDescription, true, true, 6);

            mainVBox.PackStart(hboxDescription, false, false, 6);

            HBox hboxDate = new HBox();

            var labelDate = new Label(Language.Translate(10151) + ":") { Xalign = 0, WidthRequest = 80 };
            SkinUtilsUI.Font.SetLabelFont(labelDate, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            hboxDate.PackStart(labelDate, false, false, 6);

            comboDate = new HDateEdit
            {
                CustomFormat = "yyyy-MM-dd HH:mm",
                DateTimeFormatType = DateTimeFormatTypeEnum.DateTimeCustom
            };
            // The default execution time is 06:00 on the first day of next month. AddMonths may
            // clamp the day (called on the 31st, it lands on the next month's last day), but only
            // year and month are kept. From December, the year rolls over with it.
            DateTime nextMonth = DateTime.Now.AddMonths(1);
            comboDate.CurrentDate = new DateTime(nextMonth.Year, nextMonth.Month, 1, 6, 0, 0);

            hboxDate.PackStart(comboDate, true, true, 6);

            mainVBox.PackStart(hboxDate, false, false, 6);

            HBox hboxNotify = new HBox();

            checkNotify = new CheckButton(Language.Translate(43374));
            SkinUtilsUI.Font.SetLabelFont(checkNotify.Children[0] as Gtk.Label);
            SkinUtilsUI.Font.SetLabelFontColor(checkNotify.Children[0] as Gtk.Label, "");

            hboxNotify.PackStart(checkNotify, false, false, 6);

            mainVBox.PackStart(hboxNotify, false, false, 6);

            // This expanding empty Fixed takes up spare height, so the button row sits at the
            // bottom of the form.
            mainVBox.PackStart(new Fixed(), true, true, 6);

            HBox hboxButtons = new HBox();

            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            // Disabled until an EntryXD gains focus, because OpenKeyboard needs a recorded target.
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OpenKeyboard);

            hboxButtons.PackStart(keyboardButton, false, false, 6);

            // Spacer that pushes Exit and OK to the right, away from the keyboard button.
            hboxButtons.PackStart(new Fixed(), true, true, 6);

            buttonExit = new XDctrButtonWT(ButtonType.Exit);
            buttonExit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonExitClicked);
            hboxButtons.PackStart(buttonExit, false, false, 6);

            buttonOk = new XDctrButtonWT(ButtonType.Ok);
            buttonOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonOkClicked);
            hboxButtons.PackStart(buttonOk, false, false, 6);

            mainVBox.PackStart(hboxButtons, false, false, 6);

            fix.Put(mainVBox, 0, 0);
        }

        /// <summary>
        /// Nothing happens if Validate fails, since it has already shown its message. Save is
        /// called with true, meaning a new record. On success the window closes; on failure the
        /// error is logged and shown, and the window stays open so the user can try again.
        /// </summary>
        private void OnButtonOkClicked(XDctrButtonWT button)
        {
            if (Validate())
            {
                UpdateItemsTaxesTask task = new UpdateItemsTaxesTask();
                task.TaskGuid = Guid.NewGuid();
                task.Description = entryDescription.Text;
                task.ExecutionDate = comboDate.CurrentDate;
                task.Status = AppTaskStatus.NotExecuted;
                task.IsNotify = checkNotify.Active;
                LastGuid = task.TaskGuid;
                try
                {

                    _appTaskProvider.Save(task, true);
                    Destroy();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(44294));
                }

            }
        }

        /// <summary>
        /// Stops at the first failure and shows one message. It rejects an empty description and
        /// any date that is not strictly later than now. Whitespace-only text passes this check.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrEmpty(entryDescription.Text))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4215));
                return false;
            }

            if (comboDate.CurrentDate <= DateTime.Now)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44295));
                return false;
            }

            return true;
        }

        private void OnButtonExitClicked(XDctrButtonWT button)
        {
            Canceled = true;
            LastGuid = Guid.Empty;
            Destroy();
        }
        /// <summary>
        /// Disables the keyboard button first, then re-enables it only when the sender is exactly
        /// an EntryXD that holds focus. currentFocusedObject is not cleared here, so it can still
        /// point at an earlier entry.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;
            if (sender.GetType() == typeof(EntryXD) && (sender as Gtk.Entry).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
        }

        /// <summary>
        /// Opens KeyboardWT on the last focused EntryXD, passed by ref. It does nothing when no
        /// entry has had focus.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD entry = currentFocusedObject as EntryXD;
                    KeyboardWT keyBoardDiaolog = new KeyboardWT(this, ref entry, false);
                    ShowAll();
                }
            }
        }
    }
}
