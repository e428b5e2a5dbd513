/*
 * Shows a chart report inside a docked panel. The constructor links the view model to the chart
 * control, subscribes to its refresh requests and builds a toolbar from the model's menu options,
 * or hides the bar when there are no options or the user's preference turns the menu off. On each
 * refresh the chart is rebuilt from whichever of the two configs is set, and the plain config wins
 * if both are set. Printing draws the chart into a fixed-size bitmap and shows it in a landscape
 * preview dialog. Closing marks the parent panel closed, tells the view model, then raises
 * ViewClosed.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Printing;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Widgets;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// DashboardChartView
	/// </summary>
	public partial class DashboardChartView : UserControl, IView, IViewConfig
	{
		private ChartReportViewModel _viewModel;
		private ChartWidgetConfig _chartConfig;
		private ChartWithParamWidgetConfig _chartWithParamConfig;

		public DashboardChartView(ChartReportViewModel viewModel)
		{
			InitializeComponent();
			_viewModel = viewModel;
			// The user's animation preference is read once, at construction.
			_viewModel.Model.Animated = SystemSettings.CurrentUser.Preferences.AnimateCharts;

			DataContext = _viewModel;
			// The finalizer removes this handler again.
			_viewModel.RefreshRequest += viewModel_RefreshRequest;

			chartControl.ViewModel = _viewModel;

			MenuGroup menuOptions = _viewModel.Model.GetMenuOptions(_viewModel.ViewId);
			if (menuOptions != null && menuOptions.Items.Count > 0 && SystemSettings.CurrentUser.Preferences.ShowEntityReportMenu)
			{
				Tuple<string, string> tuple = new Tuple<string, string>(_viewModel.ViewId, _viewModel.GetType().GetClassDisplayName());
				// This is assigned before the loop, so every CreateButton call below runs with
				// this view's id and class display name in place.
				RibbonBuilder.ViewId = tuple;

				foreach (RalnoRa.Framework.MenuItem menuOption in menuOptions.Items)
				{
					// Menu entries that are not MenuButton are skipped, and so are buttons for
					// which CreateButton returns null.
					if (menuOption is MenuButton)
					{
						MenuButton menuButton = menuOption as MenuButton;
						BarButtonItem barButtonItem1 = RibbonBuilder.CreateButton(menuButton);
						if (barButtonItem1 != null)
						{
							barButtonItem1.GlyphAlignment = Dock.Top;
							// The command carries the button's command ID plus this view's id and
							// display name.
							barButtonItem1.Command = new CommandWrapper(menuButton.CommandID, _viewModel.ViewId, tuple.Item2);
							barButtonItem1.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
							barButtonItem1.GlyphSize = GlyphSize.Small;
							// The item is registered with barManager first, because the link added
							// to mainBar below finds its item by Name.
							barManager.Items.Add(barButtonItem1);
							BarItemLinkCollection itemLinks = mainBar.ItemLinks;
							BarButtonItemLink barButtonItemLink = new BarButtonItemLink();
							barButtonItemLink.BarItemName = barButtonItem1.Name;
							itemLinks.Add(barButtonItemLink);
						}
					}
				}
			}
			else
			{
				mainBar.Visible = false;
			}

			Loaded += View_Loaded;
		}

		~DashboardChartView()
		{
			// If InitializeComponent threw, _viewModel was never assigned, so the guard keeps the
			// finalizer from failing.
			if (_viewModel == null) return;
			_viewModel.RefreshRequest -= viewModel_RefreshRequest;
		}

		void View_Loaded(object sender, RoutedEventArgs e)
		{
			// The handler is removed first, so loading the control again does not call
			// OnViewLoaded a second time.
			this.Loaded -= View_Loaded;
			_viewModel.OnViewLoaded();
			this.LoadSettings();
		}

		public event EventHandler<ViewClosedEventArgs> ViewClosed;

		#region Implementation of IView
		public object Ribbon { get { return null; } }
		public string ViewId { get { return _viewModel.ViewId; } }
		public void Show() { }
		public void Show(object Entity) { }
		public void Close()
		{
			// Any exception from the cast or the assignment is swallowed, so the view model and
			// ViewClosed listeners are still notified.
			try
			{
				((DocumentPanel)Parent).Closed = true;                    
			}
			catch (Exception)
			{                    
			}
			_viewModel.OnViewClosed();
			OnViewClosed();
		}
		private void OnViewClosed()
		{
			// The event is raised only when something has subscribed, and its args carry this
			// view's id.
			if (ViewClosed != null)
			{
				ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
				ViewClosed(this, args);
			}
		}
		public WindowTypes Type { get { return WindowTypes.Report; } }
		public ViewModelBase ViewModel { get { return _viewModel; } }

        public IView Iview => throw new NotImplementedException();

        public object RootGroup => null;

        public EntityModelSettings DefaultSettings => throw new NotImplementedException();

        public bool AllowIncludeReports => throw new NotImplementedException();

        public object DockLayoutManager => throw new NotImplementedException();

        public ViewModelBase ViewModelBase => throw new NotImplementedException();

        public void SaveSettings()
        { }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        { }

        public string GetSettingsId()
        {
            return string.Empty;
        }

		public bool UseViewId
		{
			get { return false; }
		}
		#endregion

		private void viewModel_RefreshRequest(object sender, EventArgs e)
		{
			// When neither config is set, BuildChart receives a null ChartWithParamWidgetConfig.
			if (_chartConfig != null)
			{
				chartControl.BuildChart(_chartConfig);
			}
			else
			{
				chartControl.BuildChart(_chartWithParamConfig);
			}
		}
		public object ExtraFieldsPanel
		{
			get { return null; }
		}

		private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
		{
			_viewModel.Refresh(null);
		}

		public ChartWidgetConfig ChartConfig
		{
			get { return _chartConfig; }
			set { _chartConfig = value; }
		}

		public ChartWithParamWidgetConfig ChartWithParamWidgetConfig
		{
			get { return _chartWithParamConfig; }
			set { _chartWithParamConfig = value; }
		}

		private void BarButtonPrintItem_ItemClick(object sender, ItemClickEventArgs e)
		{
			this.ShowPrintPreview(chartControl.ChartControl);
		}


		public void PrintPreviewRequest()
		{
			this.ShowPrintPreview(chartControl.ChartControl);
		}

		private void ShowPrintPreview(ChartControl chartControl)
		{
			DocumentPreviewWindow documentPreviewWindow = new DocumentPreviewWindow();
			documentPreviewWindow.WindowState = WindowState.Maximized;
			documentPreviewWindow.Title = RalnoRa.Utils.Localization.Language.Translate(35452);

			SimpleLink link = new SimpleLink();
			// There is one detail area, drawn by the "Data" template from this control's
			// resources, and Link_CreateDetail supplies its content.
			link.DetailCount = 1;
			link.DetailTemplate = (DataTemplate)Resources["Data"];
			link.Landscape = true;
			link.Margins.Left = 1;
			link.Margins.Right = 1;
			link.Margins.Bottom = 1;
			// The top margin is 100 and the other margins are 1.
			link.Margins.Top = 100;
			link.CreateDetail += new EventHandler<CreateAreaEventArgs>(this.Link_CreateDetail);

			documentPreviewWindow.PreviewControl.DocumentSource = link;

			// The document is built before the preview is shown as a modal dialog.
			link.CreateDocument(true);
			documentPreviewWindow.ShowDialog();
		}

		private void Link_CreateDetail(object sender, CreateAreaEventArgs e)
		{
			VisualBrush brush;
			// If there is no inner ChartControl, the wrapper control itself is painted.
			if (chartControl.ChartControl != null)
				brush = new VisualBrush(chartControl.ChartControl);
			else
				brush = new VisualBrush(this.chartControl);

			DrawingVisual dv = new DrawingVisual();
			DrawingContext dc = dv.RenderOpen();

			// The brush's default Fill stretch scales the chart to exactly 1000×480, whatever its
			// size on screen.
			dc.DrawRectangle(brush, null, new Rect(0, 0, 1000, 480));
			dc.Close();

			// At 96 DPI one device-independent unit equals one pixel, so the bitmap matches the
			// 1000×480 rectangle drawn above.
			RenderTargetBitmap rtb = new RenderTargetBitmap(1000, 480, 96, 96, PixelFormats.Default);

			rtb.Render(dv);

			// The bitmap becomes the detail area's data, which the "Data" template displays.
			e.Data = rtb;
		}


		private void BarButtonQuery_ItemClick(object sender, ItemClickEventArgs e)
		{
			_viewModel.ShowSQLQueryText();
		}
	}
}
