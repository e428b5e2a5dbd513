/*
 * Asks the user what to do with one due app task: execute it, reschedule it to a picked date and
 * time, ignore it, or cancel it. The constructor sets up a modal, undecorated window over its
 * parent, and MyBuild lays out the widgets. Each button handler records the choice in
 * AppTaskDialogResult, sends a response and destroys the dialog. A null result means the task was
 * ignored. Otherwise SelectedOption holds the choice, and for rescheduling ReScheduleDate holds
 * the picker's value.
 */
using RalnoRa.Utils;
using Gtk;
using System;
using System.Globalization;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class AppTaskConfirmationDialog : Dialog
	{
		private readonly int dialogWidth;
		private readonly int dialogHeight;
		private BaseAppTask _currentTask;
		/// <summary>
		/// Kept as a field so the reschedule handler can read the chosen date after MyBuild has
		/// returned.
		/// </summary>
		private XDctrDateAndTimePickerWT reScheduleDatePicker;

		/// <summary>
		/// Stays null until a button other than ignore is pressed; ignore also sets it back to
		/// null.
		/// </summary>
		public AppTaskDialogResult AppTaskDialogResult { get; private set; } = null;

		public AppTaskConfirmationDialog(Window parent, BaseAppTask task)
		{
			// Both sizes go through the scaling helpers, and MyBuild reuses them for the
			// background and the inner box so all three match.
			dialogWidth = ViewUtils.scale(500);
			dialogHeight = ViewUtils.scaleHeight(250);

			Decorated = false;
			WindowPosition = WindowPosition.CenterAlways;
			Modal = true;
			TransientFor = parent;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			this.SetSizeRequest(dialogWidth, dialogHeight);
			_currentTask = task;

			MyBuild();
		}

		private void MyBuild()
		{
			var bgFixed = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(bgFixed, dialogWidth, dialogHeight);
			this.VBox.Add(bgFixed);

			var vbox = new Gtk.VBox();
			vbox.BorderWidth = 15;
			vbox.SetSizeRequest(dialogWidth, dialogHeight);
			bgFixed.Put(vbox, 0, 0);

			var lbTitle = new Label();
			lbTitle.Text = Language.Translate(43307);
			SkinUtilsUI.Font.SetLabelFont(lbTitle, false, SkinUtilsUI.Font.FontSize.H1);
			vbox.PackStart(lbTitle, false, false, 5);

			var lbDescription = new Label();
			// The execution date is formatted with the current culture and passed with the
			// description as arguments to the translated text.
			lbDescription.Text = Language.Translate(43308, _currentTask.Description, _currentTask.ExecutionDate.ToString(CultureInfo.CurrentCulture));
			SkinUtilsUI.Font.SetLabelFont(lbDescription, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			lbDescription.Wrap = true;
			lbDescription.Xalign = 0;
			lbDescription.Yalign = 0;
			lbDescription.Justify = Justification.Left;
			vbox.PackStart(lbDescription, false, false, 5);

			var buttonBox = new Gtk.HBox();

			// Executar
			var executeButton = new XDctrButtonWT(ButtonType.Ok);
			executeButton.Text = Language.Translate(38107);
			executeButton.HeightRequest = 45;
			executeButton.WidthRequest = 110;
			executeButton.Clicked += OnExecuteButtonClicked;
			// PackEnd fills from the right, so the execute button ends up rightmost, with ignore
			// and then cancel added to its left.
			buttonBox.PackEnd(executeButton, false, false, 5);

			// Reagendar
			var manageReScheduleBox = new Gtk.HBox();

			Label lblReschedule = new Label();
			lblReschedule.Text = Language.Translate(43361) + ": ";
			SkinUtilsUI.Font.SetLabelFont(lblReschedule, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			manageReScheduleBox.PackStart(lblReschedule, false, false, 5);

			// DateAndTimePicker
			reScheduleDatePicker = new XDctrDateAndTimePickerWT();
			// The picker starts at the task's execution time one day later; for example, a task
			// due at 14:00 starts the picker at 14:00 on the next day.
			reScheduleDatePicker.Value = new DateTime(_currentTask.ExecutionDate.Ticks).AddDays(1);
			manageReScheduleBox.PackStart(reScheduleDatePicker, false, false, 5);

			// ButtonReschedule
			var reScheduleButton = new XDctrButtonWT(ButtonType.ButtonOk);
			reScheduleButton.HeightRequest = 45;
            reScheduleButton.Text = Language.Translate(43364);
			reScheduleButton.WidthRequest = 110;
			reScheduleButton.Clicked += OnReScheduleButtonClicked;
			manageReScheduleBox.PackEnd(reScheduleButton, false, false, 5);

			// Ignorar
			var ignoreButton = new XDctrButtonWT(ButtonType.Exit);
			ignoreButton.Text = Language.Translate(38505);
			ignoreButton.HeightRequest = 45;
			ignoreButton.Clicked += OnIgnoreButtonClicked;
			buttonBox.PackEnd(ignoreButton, false, false, 5);

			// Cancelar
			var cancelButton = new XDctrButtonWT(ButtonType.Cancel);
			cancelButton.HeightRequest = 45;
			cancelButton.WidthRequest = 110;
			cancelButton.Clicked += OnCancelButtonClicked;
			buttonBox.PackEnd(cancelButton, false, false, 5);

			// Both rows are packed at the end, so the buttons sit at the bottom and the reschedule
			// row sits just above them.
			vbox.PackEnd(buttonBox, false, false, 5);
			vbox.PackEnd(manageReScheduleBox, false, false, 5);

			ShowAll();
		}

		private void OnReScheduleButtonClicked(XDctrButtonWT button)
		{
			// The result is set before Respond so it is already in place when the response is
			// handled, before the dialog is destroyed and disposed.
			AppTaskDialogResult = new AppTaskDialogResult()
			{
				SelectedOption = AppTaskOption.ReSchedule,
				ReScheduleDate = reScheduleDatePicker.Value
			};

			Respond(ResponseType.Accept);
			Destroy();
			Dispose();
		}

		private void OnIgnoreButtonClicked(XDctrButtonWT button)
		{
			AppTaskDialogResult = null;
			// Ignoring answers with Close instead of Accept, so callers can tell it apart by the
			// response as well as by the null result.
			Respond(ResponseType.Close);
			Destroy();
			Dispose();
		}

		private void OnExecuteButtonClicked(XDctrButtonWT button)
		{
			AppTaskDialogResult = new AppTaskDialogResult()
			{
				SelectedOption = AppTaskOption.Execute
			};

			Respond(ResponseType.Accept);
			Destroy();
			Dispose();
		}

		private void OnCancelButtonClicked(XDctrButtonWT button)
		{
			// Cancel still answers Accept; only SelectedOption tells it apart from execute and
			// reschedule.
			AppTaskDialogResult = new AppTaskDialogResult()
			{
				SelectedOption = AppTaskOption.Cancel
			};

			Respond(ResponseType.Accept);
			Destroy();
			Dispose();
		}
	}
}
