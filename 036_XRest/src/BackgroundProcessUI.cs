/*
 * A window lists background processes, one row each, taken from the bag when the window is
 * constructed. Each row shows an expander with the name and description, a progress bar, an
 * optional cancel button and the estimated time. Its dismiss and log buttons become usable only
 * once the process is finished or canceled. Rows of processes still running subscribe to
 * PropertyChanged to update the bar and labels and to switch to a result message when the process
 * ends. The handler is removed when the row is destroyed.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using static RalnoRa.Utils.Localization;
using System.Diagnostics;

namespace XRest
{
	/// <summary>
	/// A UI to show a list of processes in the ProcessManager.
	/// </summary>
	public class BackgroundProcessUI : CommonFormUI
	{
		/// <summary>
		/// Create an instance of the UI.
		/// </summary>
		/// <param name="parentForm">The parent window.</param>
		/// <param name="processes">The process list.</param>
		public BackgroundProcessUI(Gtk.Window parentForm, ConcurrentBag<BackgroundProcessItem> processes)
			: base(parentForm, 600, 300, "BackgroundProcessUI", Language.Translate(41022))
		{
			// Height is a base of 150 plus 150 per process; for example, 3 processes give 600
			// before scaling. It is assigned before Initialize is called.
			var itemsHeightAccumulator = 150;
			foreach (var process in processes)
			{
				Content.PackStart(GetItem(process), false, false, 0);
				itemsHeightAccumulator += 150;
			}
			_formHeight = ViewUtils.scaleHeight(itemsHeightAccumulator);
			Initialize(FormType.ExitOnlyForm, true);
			// The keyboard button is removed after Initialize, which provides FormButtonKeyboard.
			FormHBoxButtons.Remove(FormButtonKeyboard);
		}

		/// <summary>
		/// Gets a single process.
		/// </summary>
		/// <param name="process">Process to get the item for.</param>
		/// <returns>A graphical item for a process.</returns>
		private Gtk.Widget GetItem(BackgroundProcessItem process)
		{
			var itemMainVBox = new VBox(false, 10) { BorderWidth = 10, WidthRequest = 480 };

			var descriptionAndControlsHBox = new HBox(false, 5);

			var processNameLabel = new Expander(process.Process.Name);
			SkinUtilsUI.Font.SetLabelsFont(new Label[] { (Label)processNameLabel.LabelWidget }, true, SkinUtilsUI.Font.FontSize.H3, false);
			processNameLabel.Add(GetNewLabel(process.Process.Description, halign: 0f, bold: true, fontSize: SkinUtilsUI.Font.FontSize.Paragraph1));
			descriptionAndControlsHBox.PackStart(processNameLabel);

			// Disabled until the process has finished or been canceled.
			var dismissButton = new XDctrButtonWT(ButtonType.OK) { Text = "" };
			dismissButton.Sensitive = false;
			dismissButton.Clicked += (sender) =>
			{
				// Runs the dismiss command, then removes and destroys the row. Destroying the row
				// also fires its Destroyed handler, which unsubscribes from the process.
				process.DismissCommand.Execute(null);

				Content.Remove(itemMainVBox);
				itemMainVBox.Destroy();
				itemMainVBox.Dispose();
			};
			descriptionAndControlsHBox.PackEnd(dismissButton, false, false, 0);

			XDctrButtonWT logButton = null;
			if (process.Process.AllowLog)
			{
				logButton = new XDctrButtonWT(ButtonType.BackgroundProcessLogButton) { Text = "" };
				logButton.Sensitive = false;
				logButton.Clicked += (sender) =>
				{
					process.ShowLogCommand.Execute(null);
				};
			    descriptionAndControlsHBox.PackEnd(logButton, false, false, 0);
			}

			itemMainVBox.PackStart(descriptionAndControlsHBox);

			var progressHBox = new HBox(false, 5);

			// The adjustment runs from 0 to MaxProgress, starting at CurrentProgress, with steps
			// of 1.
			var progressBar = new ProgressBar(new Adjustment(process.Process.CurrentProgress, 0, process.Process.MaxProgress, 1, 1, 1));
			progressBar.HeightRequest = 36;
			progressBar.Text = process.Process.ProgressDescription;
			progressHBox.PackStart(progressBar);

			if (process.Process.AllowCancelation)
			{
				var cancelButton = new XDctrButtonWT(ButtonType.Cancel) { Text = "" };
				cancelButton.Clicked += (button) =>
				{
					process.CancelCommand.Execute(null);
				};
				progressHBox.PackStart(cancelButton, false, false, 0);
			}
			
			itemMainVBox.PackStart(progressHBox, false, false, 0);

			var timeLabel = new Label(process.Process.EstimatedAmountOfTime) { Xalign = 1 };
			SkinUtilsUI.Font.SetLabelsFont(new Label[] { timeLabel }, false, SkinUtilsUI.Font.FontSize.Paragraph2, false);
			itemMainVBox.PackStart(timeLabel);

			// A process that has already ended gets its final view at once and no PropertyChanged
			// subscription.
			if (process.Process.Status == ProcessStatus.Canceled || process.Process.Status == ProcessStatus.Finish)
			{
				dismissButton.Sensitive = true;
				if (logButton != null)
				{
					logButton.Sensitive = true;
				}

				foreach (var control in progressHBox.Children)
				{
					progressHBox.Remove(control);
				}
				timeLabel.LabelProp = string.Empty;

				// The translated pattern receives the status string as {0}, the end time as both
				// {1} and {2}, and the duration as {3}.
				var resultMessage = string.Format(Language.Translate(38089), process.Process.StatusString, process.Process.EndDateTime, process.Process.EndDateTime, process.Process.Duration);
				progressHBox.PackStart(GetNewLabel(resultMessage, halign: 0.5f, bold: true, fontSize: SkinUtilsUI.Font.FontSize.Paragraph1));

				progressHBox.ShowAll();
			}
			else
			{
				PropertyChangedEventHandler onPropertyChanged = (object sender, PropertyChangedEventArgs e) =>
				{
					// Ignores events with no property name or from a sender that is not a
					// BackgroundProcess; the pattern binds backgroundProcess for the rest of the
					// handler.
					if (string.IsNullOrWhiteSpace(e.PropertyName) || !(sender is RalnoRa.Utils.BackgroundProcess.BackgroundProcess backgroundProcess))
					{
						return;
					}

					if (progressBar.Adjustment != null)
					{
						if (e.PropertyName == nameof(backgroundProcess.CurrentProgress))
						{
							progressBar.Adjustment.Value = backgroundProcess.CurrentProgress;
							// ProgressDescription is used as a format string with {0} as the
							// current and {1} as the maximum progress; for example, "{0}/{1}" with
							// 3 and 10 shows "3/10".
							progressBar.Text = string.Format(backgroundProcess.ProgressDescription, backgroundProcess.CurrentProgress, backgroundProcess.MaxProgress);
						}
						if (e.PropertyName == nameof(backgroundProcess.ProgressDescription))
						{
							progressBar.Text = string.Format(backgroundProcess.ProgressDescription, backgroundProcess.CurrentProgress, backgroundProcess.MaxProgress);
						}
						if (e.PropertyName == nameof(backgroundProcess.EstimatedAmountOfTime))
						{
							timeLabel.LabelProp = backgroundProcess.EstimatedAmountOfTime;
						}
					}
					// The Status check sits outside the Adjustment test, so the finished view is
					// built even when the bar has no adjustment.
					if (e.PropertyName == nameof(backgroundProcess.Status))
					{
						if (backgroundProcess.Status == ProcessStatus.Canceled || backgroundProcess.Status == ProcessStatus.Finish)
						{
							dismissButton.Sensitive = true;
							if (logButton != null)
							{
								logButton.Sensitive = true;
							}

							foreach (var control in progressHBox.Children)
							{
								progressHBox.Remove(control);
							}
							timeLabel.LabelProp = string.Empty;

							var resultMessage = string.Format(Language.Translate(38089), backgroundProcess.StatusString, backgroundProcess.EndDateTime, backgroundProcess.EndDateTime, backgroundProcess.Duration);
							progressHBox.PackStart(GetNewLabel(resultMessage, halign: 0.5f, bold: true, fontSize: SkinUtilsUI.Font.FontSize.Paragraph1));

							progressHBox.ShowAll();
						}
					}
				};
				process.Process.PropertyChanged += onPropertyChanged;
				// Unsubscribes when the row is destroyed, so the process stops updating widgets
				// that have been removed.
				itemMainVBox.Destroyed += (s, args) => process.Process.PropertyChanged -= onPropertyChanged;
			}

			// The separator closes each row, dividing it from the next.
			itemMainVBox.PackStart(new HSeparator(), false, true, 0);

			return itemMainVBox;
		}
	}
}
