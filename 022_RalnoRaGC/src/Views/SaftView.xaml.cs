/*
 * Hosts the SAF-T export window around SaftViewModel and implements IView, so the framework can
 * show and close it and learn when it has closed. The constructor picks the icon from IsStock and
 * adjusts the date editor for single-date SAF-T. It also subscribes to three view-model requests:
 * a fix request opens SaftFixView, a database validation result opens SaftErrorReportView, and a
 * support request uploads through a progress dialog. Buttons forward export, submit, email and
 * validation work to the view model.
 */
using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.ProgressDialog;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Interaction logic for SaftView.xaml
	/// </summary>
	public partial class SaftView : DevExpress.Xpf.Core.DXWindow, RalnoRa.Framework.IView
	{
		private SaftViewModel _viewModel;
		private event EventHandler<ViewClosedEventArgs> ViewClosed;

		public SaftView(SaftViewModel ViewModel)
		{
			this._viewModel = ViewModel;

            var iconPath = this._viewModel.IsStock ? "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/inventory.png" : "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/saft.png";

            new DXToolWindow(this, new DXToolWindowStyle
			{
				IconPath = iconPath,
				IconPathType = UriKind.Absolute
			});

			InitializeComponent();

			this.DataContext = this._viewModel;

			// The main application window owns this window, and Topmost is cleared so it does not
			// float above other applications.
			this.Owner = Application.Current.MainWindow;
			this.Topmost = false;

			VerifySpyPlugin();

			// For a SAF-T export without multiple dates, the final-date field is relabelled and
			// switched to a calendar-style editor.
			if (!this._viewModel.ShowMultipleDates && this._viewModel.IsSaft)
            {
				this.FinalDateLabel.Label = Language.Translate(32985);
				this.FinalDateEdit.StyleSettings = new DevExpress.Xpf.Editors.DateEditCalendarStyleSettings();
			}

            this._viewModel.FixSaftRequest += _viewModel_FixSaftRequest;
            this._viewModel.SupportRequest += _viewModel_SupportRequest;
            this._viewModel.ValidationDataBaseRequest += _viewModel_ValidationDataBaseRequest;
            // Closing the window raises the private ViewClosed event with the IView ViewId, which
            // is how IView subscribers learn of it.
            this.Closed += (s, e) => this.ViewClosed?.Invoke(this, new ViewClosedEventArgs(((IView)this).ViewId));

		}
		/// <summary>
		/// A failure the progress dialog reports and an exception thrown while starting it both
		/// show the same translated message.
		/// </summary>
		protected void _viewModel_SupportRequest(string fullPath, string error)
		{
			try
            {
				var result = ProgressDialog.Execute(Window.GetWindow(this), Language.Translate(35910), () =>
				{
					_viewModel.SendToSupport(fullPath, error);
				});

				if (result.OperationFailed)
					MessageDispatcher.Show(Language.Translate(45541));
			}
			catch (Exception)
			{
				MessageDispatcher.Show(Language.Translate(45541));
			}

		}
		protected void _viewModel_FixSaftRequest(string error)
		{
			// Opened non-modally and owned by this window, with the error text prefilled as the
			// problem description.
			SaftFixView fixView = new SaftFixView(this, error);
			fixView.Show();
		}
		protected void _viewModel_ValidationDataBaseRequest(DataTable errorTable)
		{
			SaftErrorReportView fixView = new SaftErrorReportView(this, errorTable);
			fixView.Show();
		}


		private void VerifySpyPlugin()
		{
			// Settings come from the config file of the executing assembly's location.
			Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

			Boolean enableSpy = false;

			//Verificar se está activo no config
			try
			{
				// A missing key leaves the spy off. A value that Convert.ToBoolean cannot parse
				// throws, and the catch turns the spy off.
				if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
				{
					enableSpy = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
				}
			}
			catch
			{
				enableSpy = false;
			}

			// Both the setting and the plugin DLL, looked up under a relative "plugins" path, are
			// required. Right-clicks then call SpyEvent.MouseDown on the main window's
			// DataContext, which must be a MainWindowViewModel or the cast throws.
			if (enableSpy
				&& File.Exists("plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
			{
				this.MouseRightButtonDown += (o, e) =>
				{
					((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
				};
			}
		}

		void WorkerProgressChanged(object sender, ProgressChangedArgs e)
		{
			// Progress values are marshalled to the UI thread at Background priority, and
			// e.Current becomes the bar value.
			MainProgess.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
			{
				MainProgess.Value = e.Current;
			}));
		}


		event EventHandler<ViewClosedEventArgs> RalnoRa.Framework.IView.ViewClosed
		{
			add
			{
				// Handlers are always added; they are only removed when the backing event
				// already has a subscriber.
				this.ViewClosed += value;
			}
			remove
			{
				if (this.ViewClosed != null)
				{
					lock (this.ViewClosed)
						this.ViewClosed -= value;
				}
			}
		}

		object IView.Ribbon
		{
			get { return null; }
		}

		string IView.ViewId
		{
			get { return "BulkPrintView"; }
		}


		void RalnoRa.Framework.IView.Show()
		{
			this.Show();
		}

		/// <summary>
		/// The entity argument is ignored; this behaves like the parameterless Show.
		/// </summary>
		void RalnoRa.Framework.IView.Show(object Entity)
		{
			this.Show();
		}

		void RalnoRa.Framework.IView.Close()
		{
			this.Close();
		}

		private void ButtonOpenDirectory_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
			if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				this.directoryFile.Text = fbd.SelectedPath;
			}
		}

		private void ButtonExport_Click(object sender, RoutedEventArgs e)
		{
			// The progress area is shown before the export starts.
			this.gridProgress.Visibility = Visibility.Visible;

			// Client country code 244 runs ExportSaftAO and 258 runs ExportSaftMZ; any other code
			// falls through to ExportSaftPT. The returns make sure only one export runs per click.
			if (SolroMex.ClientCountryCode == 244)
            {
				this._viewModel.ExportSaftAO();
				return;
			}

			if (SolroMex.ClientCountryCode == 258)
            {
				this._viewModel.ExportSaftMZ();
				return;
			}

			this._viewModel.ExportSaftPT();
		}

		private void ButtonExit_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		#region IView Members

		RalnoRa.Framework.ViewModelBase IView.ViewModel
		{
			get { return this._viewModel; }
		}

		public RalnoRa.Utils.WindowTypes Type
		{
			get { return WindowTypes.Entity; }
		}

		#endregion

		private void Button_Click(object sender, RoutedEventArgs e)
        {
			// The submit runs behind a progress dialog, and the returned result is not inspected
			// here.
			ProgressDialog.Execute(Window.GetWindow(this), "A submeter...", () =>
			{
				this._viewModel.SubmitSaft();
			});
        }

		private void SendEmail_Click(object sender, RoutedEventArgs e)
		{
			ProgressDialog.Execute(Window.GetWindow(this), "A enviar email...", () =>
			{
				this._viewModel.SendEmail();
			});
		}

        private void Validate_Click(object sender, RoutedEventArgs e)
        {
			// The progress area is made visible before SaftDataBaseValidation runs.
			this.gridProgress.Visibility = Visibility.Visible;
			this._viewModel.SaftDataBaseValidation();
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.ConfigureLastSaftExportDate();
		}
    }
}
