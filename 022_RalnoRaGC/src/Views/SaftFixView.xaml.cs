/*
 * Lets the user describe a SAF-T problem, then either have it rectified or send it to support.
 * Verify runs SaftFixViewModel.Rectify only after a backup to the configured BackupPath has
 * succeeded during this window's life. BackupDone records that success, so later clicks skip the
 * backup. Support sends the text box contents and closes the window only when sending does not
 * throw.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.ProgressDialog;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Interaction logic for SaftFixView.xaml
	/// </summary>
	public partial class SaftFixView : DevExpress.Xpf.Core.DXWindow
	{
		/// <summary>
		/// Serves as the DataContext and holds the BackupDone flag and BackupConfig that gate
		/// Rectify.
		/// </summary>
		private SaftFixViewModel _viewModel;

		public SaftFixView(Window owner, string problemDescription = "")
		{
			InitializeComponent();

			this._viewModel = new SaftFixViewModel();

			this._viewModel.ProblemDescription = problemDescription;

			this.DataContext = this._viewModel;

			var iconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/saft.png";

			new DXToolWindow(this, new DXToolWindowStyle
			{
				IconPath = iconPath,
				IconPathType = UriKind.Absolute
			});

			this.Owner = owner;
			this._viewModel.ProblemDescription = problemDescription;
		}

		#region Buttons

		private void ButtonVerify_Click(object sender, RoutedEventArgs e)
		{
			if (!this._viewModel.BackupDone)
			{
				// If the backup folder does not exist, a message naming the path is shown and
				// nothing is backed up or rectified.
				if (Directory.Exists(_viewModel.BackupConfig.BackupPath))
				{
					// ProgressDialog.Execute runs the backup and returns a result object, so
					// failure is read from OperationFailed rather than caught here.
					var result = ProgressDialog.Execute(Window.GetWindow(this), Language.Translate(35910), () =>
					{
						RalnoRa.Utils.BackupManager.Backup(_viewModel.BackupConfig.BackupPath);
					});

					// A failed backup is logged and leaves BackupDone false, so the next click
					// tries the backup again.
					if (result.OperationFailed)
					{
						Log.Write(result.Error);
						MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Error, "", Language.Translate(35911));
					}

					else
					{
						// The flag is set before Rectify, so a later click goes straight to
						// Rectify even if this one throws.
						this._viewModel.BackupDone = true;
						this._viewModel.Rectify();
					}
				}
				else
				{
					System.Windows.MessageBox.Show(Language.Translate(35913, _viewModel.BackupConfig.BackupPath), Language.Translate(35908));
				}
			}
			else
			{
				this._viewModel.Rectify();
			}
		}

		private void ButtonSupport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Sends the text currently in the box. Any exception keeps the window open and
				// shows a translated message instead of closing.
				this._viewModel.SendToSupport(this.TxtProblemDescription.Text);

				this.Close();
			}
			catch (Exception)
			{
				MessageDispatcher.Show(Language.Translate(41479));
			}
		}

		private void ButtonExit_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		#endregion
	}
}
