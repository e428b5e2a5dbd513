/*
 * Hosts a chart for a report view model and forwards the view model's requests to it. The
 * constructor binds the view model, hands it to the chart control, subscribes to its refresh and
 * preview requests, and refreshes the model. On the first Loaded event it notifies the view model.
 * A refresh request rebuilds the chart, and a preview request opens a modal print preview of it.
 * Close marks the hosting document panel closed, notifies the view model and raises ViewClosed.
 */
#region namespace

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Printing;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

#endregion

namespace RalnoRa.GC.Views
{
	#region class ChartReportView

	public partial class ChartReportView : UserControl, IView, IViewConfig
	{
		#region attributes

		private ChartReportViewModel _viewModel;

		#endregion

		#region constructor

		/// <summary>
		/// The handlers are attached before Model.Refresh runs, so requests raised from then on
		/// reach this view.
		/// </summary>
		public ChartReportView(ChartReportViewModel viewModel)
		{
			this.InitializeComponent();
			this._viewModel = viewModel;
			this.DataContext = this._viewModel;
			this.chartControl.ViewModel = this._viewModel;
			this._viewModel.RefreshRequest += this.viewModel_RefreshRequest;
			this._viewModel.PreviewRequest += this.viewModel_PreviewRequest;
			this._viewModel.Model.Refresh();
			this.Loaded += this.View_Loaded;
		}

		/// <summary>
		/// Detaches both handlers from the view model. It returns early when _viewModel was never
		/// assigned.
		/// </summary>
		~ChartReportView()
		{
			if (this._viewModel == null) return;
			this._viewModel.RefreshRequest -= this.viewModel_RefreshRequest;
			this._viewModel.PreviewRequest -= this.viewModel_PreviewRequest;
		}

		/// <summary>
		/// The handler unsubscribes itself first, so OnViewLoaded and LoadSettings run only on the
		/// first Loaded even if the control is loaded again.
		/// </summary>
		private void View_Loaded(object sender, RoutedEventArgs e)
		{
			this.Loaded -= this.View_Loaded;
			this._viewModel.OnViewLoaded();
			this.LoadSettings();
		}

		#endregion

		#region events

		public event EventHandler<ViewClosedEventArgs> ViewClosed;

		#endregion

		#region properties

		/// <summary>
		/// View ribbon
		/// </summary>
		public object Ribbon
		{
			get { return MainRibbon; }
		}

		/// <summary>
		/// Return ViewId
		/// </summary>
		public string ViewId
		{
			get { return this._viewModel.ViewId; }
		}

		public void Show()
		{
		}

		public void Show(object Entity)
		{
		}

		/// <summary>
		/// Walks Parent to a ContentPresenter and then to a DocumentPanel. If either link is
		/// missing, nothing is marked closed. Any exception there is swallowed, so the view model
		/// is still notified and ViewClosed still fires.
		/// </summary>
		public void Close()
		{
			try
			{
				ContentPresenter presenter = this.Parent as ContentPresenter;
				if (presenter != null)
				{
					DocumentPanel panel = presenter.Parent as DocumentPanel;
					if (panel != null)
					{
						panel.Closed = true;
					}
				}
			}
			catch (Exception) { }
			this._viewModel.OnViewClosed();
			this.OnViewClosed();
		}

		/// <summary>
		/// Raises the event only when there are subscribers, passing the view model's ViewId.
		/// </summary>
		private void OnViewClosed()
		{
			if (this.ViewClosed != null)
			{
				ViewClosedEventArgs args = new ViewClosedEventArgs(this._viewModel.ViewId);
				this.ViewClosed(this, args);
			}
		}

		public RalnoRa.Utils.WindowTypes Type
		{
			get
			{
				return WindowTypes.Report;
			}
		}

		public ViewModelBase ViewModel
		{
			get
			{
				return this._viewModel;
			}
		}

		public IView Iview
		{
			get
			{
				return null;
			}	
		}

		public object RootGroup
		{
			get
			{
				return null;
			}
		}

		public EntityModelSettings DefaultSettings
		{
			get
			{
				return null;
			}
		}


		public bool AllowIncludeReports
		{
			get
			{
				return false;
			}
		}

		public object DockLayoutManager
		{
			get
			{
				return null;
			}
		}


		public ViewModelBase ViewModelBase
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region methods

		public void SaveSettings()
		{
		}

		public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
		{
		}

		public string GetSettingsId()
		{
			return string.Empty;
		}

		public bool UseViewId
		{
			get
			{
				return false;
			}
		}
		


		#endregion

		
		#region event handlers

		private void viewModel_RefreshRequest(object sender, EventArgs e)
		{
			// With no config the chart is rebuilt from the view model's current data.
			this.chartControl.BuildChart();
		}

		private void viewModel_PreviewRequest(object sender, EventArgs e)
		{
			this.ShowPrintPreview(this.chartControl.ChartControl);
		}

		/// <summary>
		/// Replaces the chart's print options with a stretching layout. The document is landscape
		/// A4, built with CreateDocument(true), and ShowDialog blocks until the maximized preview
		/// closes.
		/// </summary>
		private void ShowPrintPreview(ChartControl chartControl)
		{
			DocumentPreviewWindow window = new DocumentPreviewWindow()
			{
				WindowState = WindowState.Maximized,
				Title = Language.Translate(35452)
			};
			PrintableControlLink link = new PrintableControlLink(chartControl);
			chartControl.PrintOptions = new ChartPrintOptions();
			chartControl.PrintOptions.SizeMode = PrintSizeMode.Stretch;
			link.Landscape = true;
			link.PaperKind = System.Drawing.Printing.PaperKind.A4;
			window.PreviewControl.DocumentSource = link;
			link.CreateDocument(true);
			window.ShowDialog();
		}

		public object ExtraFieldsPanel
		{
			get { return null; }
		}


		/// <summary>
		/// CheckParamConfig runs only when the dialog result is true. A null result counts as false
		/// through GetValueOrDefault.
		/// </summary>
		private void ShowConfigParam(object sender, RoutedEventArgs e)
		{
			Window view = new ReportParameterConfigView(this._viewModel.Model);
			view.ShowDialog();
			if (view.DialogResult.GetValueOrDefault())
			{
				this._viewModel.CheckParamConfig();
			}
		}

		#endregion
	}

	#endregion
}
