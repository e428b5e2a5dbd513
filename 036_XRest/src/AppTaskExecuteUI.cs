/*
 * Runs one app task on a BackgroundWorker while a modal, undecorated dialog shows a progress bar
 * labelled with the task's description. The constructor swaps the dialog's default box for its own
 * layout, wires the worker's events and starts it. The task's Execute receives the worker so it
 * can report progress. When the work ends, any exception is kept in Error and the dialog responds
 * with Ok even on failure, so Error must be checked afterwards.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using System.ComponentModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	internal class AppTaskExecuteUI : Dialog
	{
		private Fixed bgFixe;
		private VBox mainVBox;
		private ProgressBar progressBar;

		private Exception _error;
		private BaseAppTask _appTask;
		private object _executeResult;

		public Exception Error => _error;

		public string LabelContent => Language.Translate(43367, _appTask.Description);

		public object ExecuteResult => _executeResult;

		int width = 300;
		int height = 150;

		public AppTaskExecuteUI(BaseAppTask appTask, Gtk.Window parentWindow)
		{
			// Removing the built-in VBox frees the window's single child slot for the background
			// Fixed added below.
			Remove(VBox);
			Modal = true;
			Decorated = false;
			WindowPosition = WindowPosition.CenterAlways;
			TransientFor = parentWindow;
			_appTask = appTask;

			bgFixe = new Fixed();
			Add(bgFixe);
			SetSizeRequest(width, height);

			SkinUtilsUI.Background.SetFixedBackgroundColor(bgFixe, width, height);

			mainVBox = new VBox(false, 5);
			mainVBox.SetSizeRequest(width, height);
			bgFixe.Put(mainVBox, 0, 0);

			// Expanding empty Fixed widgets above and below the progress bar keep it vertically
			// centred.
			mainVBox.PackStart(new Fixed(), true, true, 0);

			// ProgressBar
			progressBar = new ProgressBar(new Adjustment(0, 0, 100, 1, 1, 1));
			progressBar.HeightRequest = 36;
			progressBar.Text = Language.Translate(43367, _appTask.Description);
			mainVBox.PackStart(progressBar, false, false, 0);

			mainVBox.PackStart(new Fixed(), true, true, 0);


			BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
			worker.DoWork += bw_DoWork;
			worker.RunWorkerCompleted += bw_RunWorkerCompleted;
			worker.ProgressChanged += bw_ProgressChanged;

			worker.RunWorkerAsync();

			ShowAll();
		}

		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			_appTask.Execute((BackgroundWorker)sender);
		}

		void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Hands the update to the GTK main loop so the widget is only touched from that
			// thread.
			Application.Invoke((a, b) => { progressBar.Adjustment.Value = e.ProgressPercentage; });
		}

		void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			_error = e.Error;
			Application.Invoke((a, b) => { this.Respond(ResponseType.Ok); });
		}
	}
}
