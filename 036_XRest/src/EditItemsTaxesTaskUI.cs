/*
 * Shows a modal, undecorated dialog for reviewing and rescheduling one UpdateItemsTaxesTask. The
 * dialog edits the task's execution date and notify flag and lists the pending item tax-code rows
 * tied to the task's TaskGuid. The constructor builds the widgets only when a task is given, then
 * replaces the default date and checkbox state with the task's values. Delete removes the selected
 * rows through ItemTempTaxCodesProvider, reloads the grid and closes the window once nothing is
 * left. OK checks that the date lies in the future, writes the date and flag into the task and
 * saves it; with editing disabled, OK only closes the window.
 */
using System;
using Gtk;
using HollyLibrary;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;

namespace XRest
{
    public class EditItemsTaxesTaskUI : Window
    {
        public bool Canceled;

        /// <summary>
        /// When false, the date and checkbox are insensitive, the delete button is not shown, and
        /// OK closes the window without saving.
        /// </summary>
        private bool _canEdit;

        public UpdateItemsTaxesTask LastTask;

        private Window _parentWindow;

        // Widgets

        private Fixed fix;
        private VBox mainVBox;
        private Label labelTitle;
        private HDateEdit comboDate;
        private CheckButton checkNotify;

        private DataGridList<ItemTempTaxCode> dataGridList;

        /// <summary>
        /// OK assigns ExecutionDate and IsNotify here before the save is attempted, so this field
        /// keeps the new values even when the save throws.
        /// </summary>
        private RalnoRa.Entities.UpdateItemsTaxesTask _task;

        private XDctrButtonWT buttonDelete;

        private XDctrButtonWT buttonExit;
        private XDctrButtonWT buttonOk;

        /// <summary>
        /// The same scaled size is used for the window, its background and mainVBox, so the three
        /// stay aligned.
        /// </summary>
        private int formWidth = ViewUtils.scale(600);
        private int formHeight = ViewUtils.scaleHeight(400);

        /// <summary>
        /// Shared by LoadList and delete, so both read and remove rows through one provider
        /// instance.
        /// </summary>
        private ItemTempTaxCodesProvider _provider = new ItemTempTaxCodesProvider();

        public EditItemsTaxesTaskUI(Gtk.Window parent, UpdateItemsTaxesTask task, bool canEdit) : base(WindowType.Toplevel)
        {
            _parentWindow = parent;

            _task = task;
            _canEdit = canEdit;

            // With a null task, MyBuild never runs and the widgets stay null, so the caller gets
            // an already destroyed window.
            if (_task != null)
            {
                MyBuild();

                // These run after MyBuild and override the first-of-next-month default that
                // MyBuild set.
                this.checkNotify.Active = _task.IsNotify;
                this.comboDate.CurrentDate = _task.ExecutionDate;
            }
            else
            {
                this.Destroy();

                return;
            }
        }

        /// <summary>
        /// Needs a non-null _task because the title reads its Description. It calls LoadList
        /// mid-build, so the grid already holds rows before the window is shown.
        /// </summary>
        public void MyBuild()
        {
            this.Name = "XRest.EditItemsTaxesTaskUI";
            this.Title = Language.Translate(43594);
            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Modal = true;
            this.Decorated = false;
            this.BorderWidth = 3;
            this.Resizable = false;
            this.AllowGrow = false;
            this.TransientFor = _parentWindow;
            this.WidthRequest = formWidth;
            this.HeightRequest = formHeight;

            fix = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, formWidth, formHeight);
            Add(fix);

            mainVBox = new VBox();
            mainVBox.Spacing = 6;
            mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            mainVBox.HeightRequest = formHeight;
            mainVBox.WidthRequest = formWidth;

            labelTitle = new Label(Language.Translate(43594) + ": " + _task.Description);
            SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);
            mainVBox.PackStart(labelTitle, false, true, 6);

            HBox hbox = new HBox();
            Label label = new Label(Language.Translate(39897) + ":");
            label.Xalign = 0;
            label.WidthRequest = 80;
            SkinUtilsUI.Font.SetLabelFont(label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hbox.PackStart(label, false, false, 6);

            comboDate = new HDateEdit();
            comboDate.CustomFormat = "yyyy-MM-dd HH:mm";
            comboDate.DateTimeFormatType = DateTimeFormatTypeEnum.yyyy_MM_dd_HH_mm;
            // The default is 06:00 on the first day of the following month. AddMonths rolls
            // December over into January of the next year.
            DateTime nextMonth = DateTime.Now.AddMonths(1);
            comboDate.CurrentDate = new DateTime(nextMonth.Year, nextMonth.Month, 1, 6, 0, 0);
            comboDate.Sensitive = _canEdit;
            hbox.PackStart(comboDate, false, false, 6);

            // This expanding empty Fixed takes the spare width, which keeps the label and date
            // picker packed to the left.
            hbox.PackStart(new Fixed(), true, true, 6);
            mainVBox.PackStart(hbox, false, false, 6);

            HBox hBoxCheckbox = new HBox();
            checkNotify = new CheckButton(Language.Translate(43374));
            // The cast relies on a CheckButton built from a text string having a Label as its
            // single child.
            SkinUtilsUI.Font.SetLabelFont((Label)checkNotify.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkNotify.Children[0], "");
            checkNotify.Sensitive = _canEdit;
            hBoxCheckbox.PackStart(checkNotify, false, false, 6);
            mainVBox.PackStart(hBoxCheckbox, false, false, 6);

            // List
            dataGridList = new DataGridList<ItemTempTaxCode>(
                        new System.Collections.Generic.List<ItemTempTaxCode>(),
                        new string[] {
            Language.Translate(40710) + ",ItemKeyId,left,150",
            Language.Translate(70) + ",DescriptionHolder,left,200",
            Language.Translate(38337) + ",NewTaxHolder,left,200"
            });
            // Each column spec above is a comma-separated header, bound property, alignment and
            // width. MultiSelect lets one delete act on several rows.
            dataGridList.MultiSelect = true;

            mainVBox.PackStart(dataGridList, true, true, 6);

            LoadList();

            HBox buttonsHbox = new HBox();
            buttonsHbox.PackStart(new Fixed(), true, false, 6);

            buttonDelete = new XDctrButtonWT(ButtonType.Delete);
            buttonDelete.Clicked += OnButtonDelete;
            // The button is created and wired in every case but is only packed, and so only
            // visible, when editing is allowed.
            if (_canEdit)
            {
                buttonsHbox.PackStart(buttonDelete, false, false, 6);
            }

            buttonExit = new XDctrButtonWT(ButtonType.Exit);
            buttonExit.Clicked += OnButtonExitClicked;
            buttonsHbox.PackStart(buttonExit, false, false, 6);

            buttonOk = new XDctrButtonWT(ButtonType.OkRed);
            buttonOk.Clicked += OnButtonOkClicked;
            buttonsHbox.PackStart(buttonOk, false, false, 6);

            mainVBox.PackStart(buttonsHbox, false, false, 6);

            fix.Put(mainVBox, 0, 0);
        }

        private void OnButtonOkClicked(XDctrButtonWT button)
        {
            if (!_canEdit)
            {
                this.Destroy();
                return;
            }

            // The date is compared with the time of the click, not the time the dialog opened, so
            // a date that was valid when opened can be rejected later.
            if (comboDate.CurrentDate < DateTime.Now)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43599));
                return;
            }

            _task.ExecutionDate = comboDate.CurrentDate;

            _task.IsNotify = checkNotify.Active;

            try
            {
                RalnoRa.Data.AppTaskProvider<UpdateItemsTaxesTask> provider = new RalnoRa.Data.AppTaskProvider<UpdateItemsTaxesTask>();
                provider.Save(_task, false);
                // The window closes only after a successful save. On failure it stays open, so the
                // user can retry.
                this.Destroy();
            }
            catch (Exception Ex)
            {
                Log.Write(Ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(43600));
            }
        }

        private void OnButtonExitClicked(XDctrButtonWT button)
        {
            this.Destroy();
        }

        private void OnButtonDelete(XDctrButtonWT button)
        {
            // These are indexes into DocumentList, the grid's source list, not positions in the
            // displayed order.
            int[] selectedRow = dataGridList.SelectedSourceRows;

            if ((selectedRow != null) && (selectedRow.Length > 0))
            {
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(43603) + "?") == MessageDG.MessageResponse.No)
                {
                    return;
                }
                // A failed delete is logged and reported, and the loop then goes on with the
                // remaining selected rows.
                for (int i = selectedRow.Length - 1; i >= 0; i--)
                {
                    ItemTempTaxCode taxItem = dataGridList.DocumentList[selectedRow[i]];

                    if (taxItem != null)
                    {
                        try
                        {
                            _provider.Delete(taxItem);
                        }
                        catch (Exception Ex)
                        {
                            Log.Write(Ex);
                            MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(35645));
                        }
                    }
                }
            }

            // Also runs when nothing was selected. If the reload returns no rows, for example
            // after the last row is deleted, the window closes.
            this.LoadList();
            if (dataGridList.DocumentList.Count == 0)
                this.Destroy();
        }

        /// <summary>
        /// Clearing first means repeated calls replace the rows instead of appending duplicates.
        /// ReConnectData then refreshes the grid from DocumentList.
        /// </summary>
        public void LoadList()
        {
            dataGridList.DocumentList.Clear();

            dataGridList.DocumentList.AddRange(_provider.GetAllFromTask(_task.TaskGuid));

            dataGridList.ReConnectData();
        }
    }
}
