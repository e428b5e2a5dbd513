/*
 * Shows a modal window where the user picks a report from paged button grids (favourites, built-in
 * reports and dynamic reports), fills in its parameters and views the result in a grid, with
 * totals, chart, export, print and column setup. A report button opens its report when released,
 * or opens a favourites context menu if it is held for a second or right-clicked. The chosen
 * report flows from ShowReport to ShowReportParameters. That dialog either starts
 * RefreshReportInGrid or just turns the toolbar back on. RefreshReportInGrid loads data on a
 * worker thread behind a waiting overlay, then returns to the GTK main loop to put the grid back
 * and rebuild the parameter card. _viewModel holds the current report and its column settings and
 * is read by every toolbar handler; EnableReportButtons(false) at the start of each action and
 * (true) at its end keeps the toolbar in step with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using Gdk;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using Action = System.Action;
using Color = Gdk.Color;
using Image = System.Drawing.Image;
using Key = Gdk.Key;
using Timer = System.Timers.Timer;
using Window = Gtk.Window;
using Widget = Gtk.Widget;

namespace XRest
{
	public class SyvoVansViewUI : Window
	{
		/// <summary>
		/// Window that HandleExitEvent shows again when this one is closed.
		/// </summary>
		private Window _parentWin;
		private VBox _gridContainer;
		/// <summary>
		/// Overlay created on the first ShowWaiting, sized to the background at that moment, and
		/// reused for later loads.
		/// </summary>
		private WaitingWT _waiting;
		private ReportNotebook _reportButtonsTabs;
		private Label _gridLabel;
		/// <summary>
		/// Single grid instance. RefreshReportInGrid takes it out of _gridContainer during a load
		/// and swaps in _gridDummie until the data is ready.
		/// </summary>
		private XDctrGridViewReport _grid;
		private HBox _reportExtraOptions;
		private HBox _parametersCard;
		/// <summary>
		/// Font size read by BuildParameterLabel and BuildParameterValue. BuildParametersCard sets
		/// it, and AdjustWidthAndHeight lowers it until the card fits.
		/// </summary>
		private Int32 _parametersCardSize;
		/// <summary>
		/// Plain white placeholder that fills the grid area while a report is loading.
		/// </summary>
		private EventBox _gridDummie;
		/// <summary>
		/// Static, so every window of this type shares it. It is built only on the first MyBuild,
		/// and its Title comes from the window that built it.
		/// </summary>
		private static XDctrGridView.settings _gridSettings;

		/// <summary>
		/// Shared between the GTK event handlers and the timer's Elapsed handler, so reads and
		/// writes of its Button happen under lock(_longPress) on release and on timer fire.
		/// </summary>
		private readonly LongPress _longPress = new LongPress();

		/// <summary>
		/// Local copy of SyvoVans.FavoriteReports. Each key is either a report Type or a
		/// DynamicReportData, which are the two shapes AssingReportButtons can bind.
		/// </summary>
		private readonly List<KeyValuePair<object, String>> _favReportsList = new List<KeyValuePair<object, String>>();
		private readonly List<ButtonXD> _favReportsButtonsList = new List<ButtonXD>();

		/// <summary>
		/// Pagination widgets of the favourites tab, captured by BuildReportsButtons so that
		/// RefreshFavoritesTab can reset that tab to page 1.
		/// </summary>
		private Label _favoritePage;
		private EventBox _favoriteLeftArrow;
		private EventBox _favoriteRightArrow;

		private readonly List<ButtonXD> _syvoVansButtonsList = new List<ButtonXD>();
		private readonly List<ButtonXD> _diReportsButtonsList = new List<ButtonXD>();

		/// <summary>
		/// Expand and collapse are hidden on first expose and shown again by EnableReportButtons
		/// only for master-detail grids.
		/// </summary>
		private readonly ButtonXD _btExpandAll = new ButtonXD {Image = XDctrGridView.GetIcon("white_add", 25, 25), WidthRequest = ViewUtils.scale(27), HeightRequest = ViewUtils.scaleHeight(27), ButtonBorder = 1, LabelPosition = ButtonXD.Position.Center};
		private readonly ButtonXD _btCollapseAll = new ButtonXD { Image = XDctrGridView.GetIcon("white_remove", 25, 25), WidthRequest = ViewUtils.scale(27), HeightRequest = ViewUtils.scaleHeight(27), ButtonBorder = 1, LabelPosition = ButtonXD.Position.Center };
		/// <summary>
		/// Search and filter start disabled and stay so until EnableReportButtons finds rows in the
		/// loaded report.
		/// </summary>
		private readonly ButtonXD _btSearchGrid = new ButtonXD { Sensitive = false, Image = XDctrGridView.GetIcon("find", 25, 25), WidthRequest = ViewUtils.scale(27), HeightRequest = ViewUtils.scaleHeight(27), ButtonBorder = 1, LabelPosition = ButtonXD.Position.Center };
		private readonly ButtonXD _btFilterGrid = new ButtonXD { Sensitive = false, Image = XDctrGridView.GetIcon("filter", 25, 25), WidthRequest = ViewUtils.scale(27), HeightRequest = ViewUtils.scaleHeight(27), ButtonBorder = 1, LabelPosition = ButtonXD.Position.Center };

		/// <summary>
		/// Toolbar buttons start disabled because no report is loaded yet; EnableReportButtons
		/// turns them on once _viewModel has a report.
		/// </summary>
		private readonly EventBox _buttonChart = new EventBox { Sensitive = false, Child = new Frame { Child = new Gtk.Image(new Pixbuf(Constant.PathStyleImageIcon + "chart.png", ViewUtils.scale(49), ViewUtils.scaleHeight(57))), WidthRequest = ViewUtils.scale(80) }, VisibleWindow = false };
		private readonly EventBox _buttonRefresh = new EventBox { Sensitive = false, Child = new Frame { Child = new Gtk.Image(new Pixbuf(Constant.PathStyleImageIcon + "spreadsheet.png", ViewUtils.scale(53), ViewUtils.scaleHeight(61))), WidthRequest = ViewUtils.scale(80) }, VisibleWindow = false };
		private readonly EventBox _buttonExport = new EventBox { Sensitive = false, Child = new Frame { Child = new Gtk.Image(new Pixbuf(Constant.PathStyleImageIcon + "export.png", ViewUtils.scale(62), ViewUtils.scaleHeight(55))), WidthRequest = ViewUtils.scale(80) }, VisibleWindow = false };
		private readonly EventBox _buttonPrint = new EventBox { Sensitive = false, Child = new Frame { Child = new Gtk.Image(new Pixbuf(Constant.PathStyleImageIcon + "print.png", ViewUtils.scale(62), ViewUtils.scaleHeight(56))), WidthRequest = ViewUtils.scale(80) }, VisibleWindow = false };
		private readonly EventBox _buttonGridConfig = new EventBox { Sensitive = false, Child = new Frame { Child = new Gtk.Image(new Pixbuf(Constant.PathStyleImageIcon + "config.png", ViewUtils.scale(80), ViewUtils.scaleHeight(75))), WidthRequest = ViewUtils.scale(80) }, VisibleWindow = false };


		/// <summary>
		/// Stays null until a report is chosen. ShowReport sets it back to null when given a null
		/// report.
		/// </summary>
		private SyvoVanViewModel _viewModel ;



		/// <summary>
		/// Takes the parent's requested size and shows itself as a modal, undecorated dialog over
		/// that parent.
		/// </summary>
		public SyvoVansViewUI(Window ParentWin) : base(Gtk.WindowType.Toplevel)
		{
			WidthRequest = ParentWin.WidthRequest;
			HeightRequest = ParentWin.HeightRequest;
			Name = "XRest.ReportUI";
			Title = Language.Translate(10340);
			TypeHint = WindowTypeHint.Dialog;
			WindowPosition = WindowPosition.CenterOnParent;
			Modal = true;
			TransientFor = ParentWin;
			Resizable = false;
			AllowGrow = false;
			Decorated = false;
			FocusOnMap = false;
			DeleteEvent += HandleExitEvent;

			_parentWin = ParentWin;

			// The long-press timer raises Elapsed on a thread-pool thread, not on the GTK thread.
			_longPress.Timer.Elapsed += handleReportButtonLongPress;

			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
			{
				Fullscreen();
			}

			// Init must run before MyBuild, because MyBuild reads FavoriteReports, Reports and
			// DynamicReports to fill the three tabs.
			SyvoVans.Init();
			MyBuild();
		}

		private void MyBuild ()
		{
			// Tabs are added in a fixed order. Favourites must stay at index 0, because
			// RefreshFavoritesTab shows and hides it by that index.
			_reportButtonsTabs = new ReportNotebook();

			VBox favReportsButtonsTab = new VBox(true, 0);
			FillFavoritesList(SyvoVans.FavoriteReports);
			BuildReportsButtons(_favReportsButtonsList, favReportsButtonsTab, _favReportsList, true);
			// With no favourites, RefreshFavoritesTab is put off until the notebook's first
			// expose, where it hides tab 0 for as long as the list is empty.
			if(_favReportsList.Count == 0)
			{
				_reportButtonsTabs.ExposeEvent += ExposeFavoritesTab;
			}
			else
			{
				AssingReportButtons(_favReportsButtonsList, _favReportsList);
			}
			_reportButtonsTabs.AddNewTab(Language.Translate(38066), null, favReportsButtonsTab);

			VBox reportsButtonsTab = new VBox(true, 0);
			BuildReportsButtons(_syvoVansButtonsList, reportsButtonsTab, SyvoVans.Reports);
			AssingReportButtons(_syvoVansButtonsList, SyvoVans.Reports);
			// The tab caption adds the current brand's product prefix, or "XD" when no brand is
			// set.
			_reportButtonsTabs.AddNewTab(Language.Translate(10340) + " " + (Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix) + " ", null, reportsButtonsTab);


			VBox dynamicReportsButtonsTab = new VBox(true, 0);
			BuildReportsButtons(_diReportsButtonsList, dynamicReportsButtonsTab, SyvoVans.DynamicReports);
			AssingReportButtons(_diReportsButtonsList, SyvoVans.DynamicReports);
			_reportButtonsTabs.AddNewTab(Language.Translate(31826), null, dynamicReportsButtonsTab);

			HBox reportButtonsTabsContainer = new HBox(false, 0);
			reportButtonsTabsContainer.PackStart(_reportButtonsTabs, true, true, 0);
			reportButtonsTabsContainer.PackStart(new Dummie(), false, false, (uint)ViewUtils.scale(6));


			_gridLabel = new Label { Text = Language.Translate(348), Xalign = 0 };
			_gridLabel.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinFontColor);
			_gridLabel.ModifyFont(FontDescription.FromString("Lucida Sans " + ViewUtils.scaleHeight(15)));

			// Eventos dos botoes de expandir e comprimir
			_btExpandAll.Clicked += delegate { _grid.ExpandAll(); };
			_btCollapseAll.Clicked += delegate { _grid.CollapseAll(); };
			_btSearchGrid.Clicked += delegate { _grid.ShowSearch(WindowPosition.Mouse, false); };
			_btFilterGrid.Clicked += delegate { _grid.ShowFilter(WindowPosition.Mouse, false); };


			// Botão para esconder/mostrar os relatórios
			var btHideMasterDetail = new ButtonXD { Image = new Pixbuf(Constant.PathImagePageConfig.ToString() + "moveresize.png", ViewUtils.scale(25), ViewUtils.scaleHeight(25)), WidthRequest = ViewUtils.scale(27), HeightRequest = ViewUtils.scaleHeight(27), ButtonBorder = 1, LabelPosition = ButtonXD.Position.Center };
			// Shows or hides the whole report-buttons column, so the grid column can be seen on
			// its own.
			btHideMasterDetail.Clicked += delegate { reportButtonsTabsContainer.Visible = !reportButtonsTabsContainer.Visible; };

			// Container do grid (Incluindo o label)
			HBox containerLabelAndExpandCollapse = new HBox(false, 0);
			containerLabelAndExpandCollapse.ModifyBg(StateType.Normal, new Gdk.Color(System.Byte.MaxValue, 0, 0));
			containerLabelAndExpandCollapse.PackStart(new Dummie(),false,false, (uint)ViewUtils.scale(2));
			containerLabelAndExpandCollapse.PackStart(_gridLabel, true, true, 0);
			containerLabelAndExpandCollapse.PackStart(_btExpandAll, false, false, (uint)ViewUtils.scale(2));
			containerLabelAndExpandCollapse.PackStart(_btCollapseAll, false, false, (uint)ViewUtils.scale(2));
			containerLabelAndExpandCollapse.PackStart(_btSearchGrid, false, false, (uint)ViewUtils.scale(2));
			containerLabelAndExpandCollapse.PackStart(_btFilterGrid, false, false, (uint)ViewUtils.scale(2));
			containerLabelAndExpandCollapse.PackStart(btHideMasterDetail, false, false, (uint)ViewUtils.scale(2));

			var containerLabelAndExpandCollapseWithBackground = new EventBox { Child = containerLabelAndExpandCollapse };
			containerLabelAndExpandCollapseWithBackground.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut);
			// One-shot handler that hides expand and collapse when this bar is first drawn.
			containerLabelAndExpandCollapseWithBackground.ExposeEvent += HideMasterDetailButtons;

			// Grid
			if (_gridSettings == null) 
			{
				// Example: if scale(15) gives 15, the header is 15 pt and 30 px high, and the row
				// height is ceil(15 × 1.6) = 24.
				var maxSize = ViewUtils.scale(15);
				_gridSettings = new XDctrGridView.settings
				{
					Title = Title,
					HeaderFontSize = maxSize,
					HeaderHeight = maxSize * 2,
					RowFontSize = maxSize,
					RowHeight = Int32.Parse(Math.Ceiling(maxSize * 1.6).ToString()),
					CanResizeColumns = true
				};
			}
			
			_grid = new XDctrGridViewReport(_gridSettings);
			_gridDummie = new EventBox();
			_gridDummie.ModifyBg(StateType.Normal, new Gdk.Color(System.Byte.MaxValue, System.Byte.MaxValue, System.Byte.MaxValue));
			_gridDummie.ShowAll();

			// Holds either _grid or _gridDummie, never both. RefreshReportInGrid swaps them.
			_gridContainer = new VBox();
			_gridContainer.PackStart(_grid, true, true, 0);
			
			//	Totalizadores
			Label totalLabel = new Label(Language.Translate(33319)) { Xalign = 0.0f };
			totalLabel.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut);
			totalLabel.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinFontColor);
			totalLabel.ModifyFont(FontDescription.FromString("Lucida Sans " + ViewUtils.scaleHeight(15)));
			// Totals start at "0.00" and change only when a grid row is double-clicked.
			Label totalValue = new Label(0.ToString("0.00")) { Xalign = 1.0f };
			totalValue.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut);
			totalValue.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinFontColor);
			totalValue.ModifyFont(FontDescription.FromString("Lucida Sans " + ViewUtils.scaleHeight(15)));

			var containerLabelAndExpandCollapseGridTotal = new HBox(false, 0);
			containerLabelAndExpandCollapseGridTotal.PackStart(totalLabel, true, true, 0);
			containerLabelAndExpandCollapseGridTotal.PackStart(totalValue, true, true, 0);

			var containerLabelAndExpandCollapseGridTotalWithBackground = new EventBox {Child = containerLabelAndExpandCollapseGridTotal};
			containerLabelAndExpandCollapseGridTotalWithBackground.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut);

			// Montagem do componente final na tela
			var gridContainerFull = new VBox(false, 0);
			gridContainerFull.PackStart(containerLabelAndExpandCollapseWithBackground, false, false, (uint)ViewUtils.scaleHeight(2));
			gridContainerFull.PackStart(_gridContainer, true, true, 0);
			gridContainerFull.PackStart(containerLabelAndExpandCollapseGridTotalWithBackground, false, false, 0);



			// Eventos do grid para atualização do valor dos totalizadores
			_grid.RowDoubleClicked += delegate (object sender, EventArgs e)
			{
				// Double-clicking a row sums the column that was clicked. The total label then
				// reads "<grid title> - <column caption>". If no summable column can be found, the
				// total goes back to its initial text and 0.00.
				object summaryValue = null;
				String fieldName = null;
				if (e != null && e is RowActivatedArgs)
				{
					TreeViewColumn column = ((RowActivatedArgs)e).Column;
					if (column != null && column is XDctrGridViewColumn)
					{
						fieldName = ((XDctrGridViewColumn)column).Caption;
						summaryValue = _grid.GetSummary(((XDctrGridViewColumn)column).GridField, XDctrGridViewColumn.Summary.sum);
					}
				}
				if (summaryValue != null)
				{
					totalLabel.Text = _gridLabel.Text + " - " + fieldName;
					totalValue.Text = Language.Translate(33319) + " " + summaryValue;
				}
				else
				{
					totalLabel.Text = Language.Translate(33319);
					totalValue.Text = 0.ToString("0.00");
				}
			};
			// The search and filter icons switch to their "active" images while search or filter
			// text is set, and switch back when the text is cleared.
			_grid.SearchChanged += delegate { _btSearchGrid.Image = String.IsNullOrEmpty(_grid.SearchText) ? XDctrGridView.GetIcon("find", 25, 25) : XDctrGridView.GetIcon("found", 25, 25); };
			_grid.FilterChanged += delegate { _btFilterGrid.Image = String.IsNullOrEmpty(_grid.FilterText) ? XDctrGridView.GetIcon("filter", 25, 25) : XDctrGridView.GetIcon("unfilter", 25, 25); };

			//Parametros e valores
			_reportExtraOptions = new HBox(false, ViewUtils.scale(5));
			_parametersCard = new HBox(false, ViewUtils.scale(5));

			// botao de mostrar gráfico
			_buttonChart.ButtonPressEvent += HandleChartButtonClicked;

			// botao de Atualizar / Reload
			_buttonRefresh.ButtonPressEvent += HandleRefreshButtonClicked;

			// botao de Exportar
			_buttonExport.ButtonPressEvent += HandleExportButtonClicked;

			// botao de Imprimir
			_buttonPrint.ButtonPressEvent += HandlePrintButtonClicked;

			// botao de Configurar Grid
			_buttonGridConfig.ButtonPressEvent += HandleGridColumnsConfigButtonClicked;

			// botao de Exit
			var buttonExit = new EventBox { Child = new Frame { Child = new Gtk.Image(new Pixbuf(Constant.PathStyleImageIcon.ToString() + "exit.png", ViewUtils.scale(57), ViewUtils.scaleHeight(49))), WidthRequest = ViewUtils.scale(80) }, VisibleWindow = false };
			buttonExit.ButtonPressEvent += HandleExitEvent;


			// container com os botões
			HBox reportOptionsButtons = new HBox(false, ViewUtils.scale(5)) { HeightRequest = ViewUtils.scaleHeight(75) };
			// PackEnd places each button to the left of the one added before it, so exit ends up
			// rightmost and chart leftmost.
			reportOptionsButtons.PackEnd(buttonExit, false, false, 0);
			reportOptionsButtons.PackEnd(_buttonGridConfig, false, false, 0);
			reportOptionsButtons.PackEnd(_buttonPrint, false, false, 0);
			reportOptionsButtons.PackEnd(_buttonExport, false, false, 0);
			reportOptionsButtons.PackEnd(_buttonRefresh, false, false, 0);
			reportOptionsButtons.PackEnd(_buttonChart, false, false, 0);

			// container de parâmetros e botões
			HBox parametersAndButtons = new HBox(false, ViewUtils.scale(5)) { HeightRequest = ViewUtils.scaleHeight(75) };
			parametersAndButtons.PackStart(_reportExtraOptions, false, false, 0);
			parametersAndButtons.PackStart(_parametersCard, false, false, 0);
			parametersAndButtons.PackEnd(reportOptionsButtons, false, true, 0);


			// container das tabs dos relatórios e grid do relatório
			HBox container2Grids = new HBox(true, 0);
			container2Grids.PackStart(reportButtonsTabsContainer, true, true, 0);
			container2Grids.PackStart(gridContainerFull, true, true, 0);

			// Container Vertical que abriga os containers dos relatórios, grids, parametros e botoes
			VBox fullContainerOfReports = new VBox(false, 0) { WidthRequest = ViewUtils.scale(1012), HeightRequest = ViewUtils.scaleHeight(760) };
			fullContainerOfReports.PackStart(container2Grids, true, true, 0);
			fullContainerOfReports.PackEnd(parametersAndButtons, false, true, (uint)ViewUtils.scale(6));


			// montagem final da tela
			Fixed fixedBackground = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
			Gtk.Image backgroundImage = new Gtk.Image(new Pixbuf(Constant.PathImageReports + "background.png", ViewUtils.scale(1024), ViewUtils.scaleHeight(768), false));
			fixedBackground.Put(backgroundImage, 0, 0);
			Gtk.Image barImage = new Gtk.Image(new Pixbuf(Constant.PathImageReports + "bar.png", ViewUtils.scale(1014), ViewUtils.scaleHeight(80), false));
			fixedBackground.Put(barImage, ViewUtils.scale(6), ViewUtils.scaleHeight(683));
			fixedBackground.Put(fullContainerOfReports, ViewUtils.scale(6), ViewUtils.scale(6));

			// The Fixed added here is the window's only child. ShowWaiting and HideWaiting depend
			// on this when they cast Child to Fixed.
			Add(fixedBackground);
		}

		/// <summary>
		/// Oculta os botões de expandir e de Collapsar
		/// </summary>
		private void HideMasterDetailButtons(object sender, ExposeEventArgs args)
		{
			// Detaches itself, so the buttons are hidden only on the first expose.
			if (sender != null && sender is EventBox)
			{
				((EventBox)sender).ExposeEvent -= HideMasterDetailButtons;
			}
			_btExpandAll.Visible = false;
			_btCollapseAll.Visible = false;
		}

		/// <summary>
		/// Builds a 5×4 grid of cells. The last cell, at row 4 and column 3, holds the pagination
		/// arrows, so 19 report buttons are appended to buttons, which form one page. The report
		/// labels are filled in later by AssingReportButtons.
		/// </summary>
		private void BuildReportsButtons(List<ButtonXD> buttons, VBox container, IList reports, Boolean isFavoriteTab = false)
		{
			VBox buttonsConteinerVBox = new VBox(true, 0);
			// Linhas
			for (int i = 0; i < 5; i++)
			{
				var buttonsConteinerHBox = new HBox(true, 0);
				// Colunas
				for (int j = 0; j < 4; j++)
				{
					if (i == 4 && j == 3)
					{
						// Botoes de paginação
						EventBox leftArrow = new EventBox {VisibleWindow = false, ChildVisible = true};
						leftArrow.Add(new Gtk.Image(new Pixbuf(Constant.PathImageReports + "leftarrow.png", ViewUtils.scale(30), ViewUtils.scaleHeight(52))));
						leftArrow.HeightRequest = ViewUtils.scaleHeight(120);
						leftArrow.WidthRequest = ViewUtils.scale(60);
						leftArrow.Sensitive = false;

						Label lbPage = new Label("1");
						SkinUtilsUI.Font.SetLabelFont(lbPage);

						EventBox rightArrow = new EventBox { VisibleWindow = false, ChildVisible = true };
						rightArrow.Add(new Gtk.Image(new Pixbuf(Constant.PathImageReports + "rightarrow.png", ViewUtils.scale(30), ViewUtils.scaleHeight(52))));
						rightArrow.HeightRequest = ViewUtils.scaleHeight(120);
						rightArrow.WidthRequest = ViewUtils.scale(60);
						// At this cell the 19 buttons already exist, so with 19 or fewer reports
						// there is no page 2 and the right arrow starts disabled.
						rightArrow.Sensitive = reports.Count > buttons.Count;

						// Only the favourites tab keeps its pagination widgets, because its list
						// can change later and RefreshFavoritesTab must reset them.
						if (isFavoriteTab)
						{
							_favoritePage = lbPage;
							_favoriteLeftArrow = leftArrow;
							_favoriteRightArrow = rightArrow;
						}

						// Container com os botoes de paginação
						HBox paginationContainer = new HBox(true, 0);
						paginationContainer.PackStart(leftArrow);
						paginationContainer.PackStart(lbPage);
						paginationContainer.PackStart(rightArrow);
						buttonsConteinerHBox.PackStart(paginationContainer, true, true, (uint)ViewUtils.scale(3));
						// eventos para os botoes de paginação
						leftArrow.ButtonReleaseEvent += delegate
						{
							// The current page is read back from the label text, so the label is
							// the only store of page state.
							int pg;
							if (Int32.TryParse(lbPage.Text, out pg))
							{
								pg--;
								lbPage.Text = pg.ToString();
								leftArrow.Sensitive = pg > 1;
								// Example with 19 buttons: after moving back to page 2, the right
								// arrow stays enabled only if there are more than 38 reports.
								rightArrow.Sensitive = reports.Count > (buttons.Count * pg);
								AssingReportButtons(buttons, reports, pg);
							}
						};
						rightArrow.ButtonReleaseEvent += delegate
						{
							int pg;
							if (Int32.TryParse(lbPage.Text, out pg))
							{
								pg++;
								lbPage.Text = pg.ToString();
								leftArrow.Sensitive = true;
								// Example: 45 reports. Moving to page 3 shows indices 38 to 44 and
								// disables the right arrow, since 45 > 57 is false.
								rightArrow.Sensitive = reports.Count > (buttons.Count * pg);
								AssingReportButtons(buttons, reports, pg);
							}
						};
					}
					else
					{
						// Botoes da Lista
						var btReportOption = new ButtonXD();
						// Marks which tab the button is on. ShowFavoriteContextMenu uses this to
						// offer remove instead of add, and it ignores buttons without the flag.
						btReportOption.Data["favorite"] = isFavoriteTab;
						btReportOption.ResizeImage = false;
						btReportOption.ButtonBorder = 1;
						btReportOption.HeightRequest = ViewUtils.scaleHeight(120);
						btReportOption.WidthRequest = ViewUtils.scale(120);
						// Press and release together drive the LongPress logic: a quick release
						// opens the report, and a held press opens the favourites menu.
						btReportOption.ButtonPressEvent += handleReportButtonPressed;
						btReportOption.ButtonReleaseEvent += handleReportButtonReleased;
						buttonsConteinerHBox.PackStart(btReportOption, true, true, (uint)ViewUtils.scale(3));
						// Adiciona ao componente da lista, ao clicar leva ao relatorio ligado a ele
						buttons.Add(btReportOption);
					}
				}
				// Container Horizontal que guarda os buttons da linha corrente
				var buttonsConteinerFullLine = new HBox(false, 0);
				buttonsConteinerFullLine.PackStart(buttonsConteinerHBox, true, true, (uint)ViewUtils.scale(3));
				// Container Vertical que guarda os container das linhas
				buttonsConteinerVBox.PackStart(buttonsConteinerFullLine, true, true, (uint)ViewUtils.scaleHeight(3));
			}


			container.PackStart(buttonsConteinerVBox, true, true, (uint)ViewUtils.scale(3));
			
		}

		/// <summary>
		/// Converts a System.Drawing image to a Pixbuf by saving it to memory as BMP and reading
		/// that back. It disposes the source image on success. It returns null for a null image, or
		/// when the conversion throws, in which case the exception is written to the console.
		/// </summary>
		private Pixbuf ImageToPixbuf(Image image)
		{
			if (image != null)
			{
				try
				{
					using (MemoryStream stream = new MemoryStream())
					{
						image.Save(stream, ImageFormat.Bmp);
						stream.Position = 0;
						Pixbuf pixbuf = new Pixbuf(stream);
						stream.Close();
						stream.Dispose();
						image.Dispose();
						return pixbuf;
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
				}
			}
			return null;
		}

		private void ExposeFavoritesTab(object sender, EventArgs e)
		{
			// One-shot: it detaches itself so the favourites refresh runs only on the first
			// expose.
			_reportButtonsTabs.ExposeEvent -= ExposeFavoritesTab;

			RefreshFavoritesTab();
		}

		private void FillFavoritesList(List<KeyValuePair<object, String>> list)
		{
			// Copies the entries, so later changes to the source list are not seen until the next
			// FillFavoritesList.
			_favReportsList.Clear();
			_favReportsList.AddRange(list);
		}

		/// <summary>
		/// Monta o card de parametros
		/// </summary>
		private void BuildParametersCard(Int32 size)
		{

			// Stored before any widgets are built, because BuildParameterLabel and
			// BuildParameterValue read this field for their font size.
			_parametersCardSize = size;

			// Remove todos os itens antigos do card de parametros
			foreach (Widget item in _parametersCard.Children)
			{
				_parametersCard.Remove(item);
			}

			// Monta o container de parametros
			if (_viewModel != null && _viewModel.Report != null)
			{
				Int32 leftParamsCount = 0;
				Int32 rightParamsCount = 0;

				VBox leftParametersNames = new VBox(true, ViewUtils.scaleHeight(5));
				VBox leftParametersValues = new VBox(true, ViewUtils.scaleHeight(5));
				VBox rightParametersNames = new VBox(true, ViewUtils.scaleHeight(5));
				VBox rightParametersValues = new VBox(true, ViewUtils.scaleHeight(5));

				foreach (ReportParameterGroup paramGroup in _viewModel.Report.ParameterGroups)
				{
					if (paramGroup.IsVisible)
					{
						if (paramGroup.Orientation == ReportParameterGroup.ItemOrientation.Vertical)
						{
							VBox paramContainer1;
							VBox paramContainer2;
							// A vertical group goes entirely to the column with fewer rows. Ties
							// go to the left. Example: left 2 and right 3 puts the whole group on
							// the left.
							if (rightParamsCount >= leftParamsCount)
							{
								paramContainer1 = leftParametersNames;
								paramContainer2 = leftParametersValues;
							}
							else
							{
								paramContainer1 = rightParametersNames;
								paramContainer2 = rightParametersValues;
							}
							foreach (ReportParameter param in paramGroup.Parameters)
							{
								if (param.IsVisible)
								{
									paramContainer1.PackStart(BuildParameterLabel(param.Caption), false, false, 0);
									paramContainer2.PackStart(BuildParameterValue(param), false, false, 0);
									if (paramContainer1 == leftParametersNames)
									{
										leftParamsCount += 1;
									}
									else
									{
										rightParamsCount += 1;
									}
								}
							}
						}
						else if (paramGroup.Orientation == ReportParameterGroup.ItemOrientation.Horizontal)
						{
							// A horizontal group first pads the shorter side with Dummie rows
							// until both columns are even, then deals its visible parameters left,
							// right, left and so on. Example: left 3 and right 1 pads the right to
							// 3, then three parameters make left 5 and right 4.
							while (leftParamsCount > rightParamsCount)
							{
								rightParamsCount++;
								rightParametersNames.PackStart(new Dummie(), false, false, 0);
								rightParametersValues.PackStart(new Dummie(), false, false, 0);
							}
							while (rightParamsCount > leftParamsCount)
							{
								leftParamsCount++;
								leftParametersNames.PackStart(new Dummie(), false, false, 0);
								leftParametersValues.PackStart(new Dummie(), false, false, 0);
							}
							Boolean onLeft = true;
							foreach (ReportParameter param in paramGroup.Parameters)
							{
								if (param.IsVisible)
								{
									VBox paramContainer1;
									VBox paramContainer2;
									if (onLeft)
									{
										leftParamsCount += 1;
										paramContainer1 = leftParametersNames;
										paramContainer2 = leftParametersValues;
									}
									else
									{
										rightParamsCount += 1;
										paramContainer1 = rightParametersNames;
										paramContainer2 = rightParametersValues;
									}
									onLeft = !onLeft;
									paramContainer1.PackStart(BuildParameterLabel(param.Caption), false, false, 0);
									paramContainer2.PackStart(BuildParameterValue(param), false, false, 0);
								}
							}
						}
					}
				}
				// Final padding gives all four homogeneous VBoxes the same number of rows, so each
				// label lines up with its value across the two columns.
				while (leftParamsCount > rightParamsCount)
				{
					rightParamsCount++;
					rightParametersNames.PackStart(new Dummie(), false, false, 0);
					rightParametersValues.PackStart(new Dummie(), false, false, 0);
				}
				while (rightParamsCount > leftParamsCount)
				{
					leftParamsCount++;
					leftParametersNames.PackStart(new Dummie(), false, false, 0);
					leftParametersValues.PackStart(new Dummie(), false, false, 0);
				}
				_parametersCard.PackStart(leftParametersNames, false, false, 0);
				_parametersCard.PackStart(leftParametersValues, false, false, 0);
				_parametersCard.PackStart(rightParametersNames, false, false, 0);
				_parametersCard.PackStart(rightParametersValues, false, false, 0);
			}
			_parametersCard.ShowAll();
			// Attached again on every build. Each expose may call BuildParametersCard again with a
			// smaller size, and that repeats until the card fits.
			_parametersCard.ExposeEvent += AdjustWidthAndHeight;
		}


		/// <summary>
		/// Funcão localmente chamada para montar as labels dos parametros
		/// </summary>
		private Label BuildParameterLabel(String label)
		{
			Label lblParamName = new Label(label);
			// Parameter names are drawn in white at the current card font size.
			lblParamName.ModifyFg(StateType.Normal, new Color(255, 255, 255));
			lblParamName.ModifyFont(FontDescription.FromString(SkinUtilsUI.LoadedSkin.SkinFontName + " " + _parametersCardSize));
			return lblParamName;
		}

		/// <summary>
		/// Funcão localmente chamada para montar os containers dos valores dos parametros
		/// </summary>
		private Container BuildParameterValue(ReportParameter param)
		{
			// Verifica o tipo de campo e troca os valores do parametro caso tenha um expecifico
			object paramText;
			// Picks the text to show for the parameter. A Boolean result is drawn as a checkbox
			// instead of a label.
			switch (param.ViewType)
			{
				case ReportParameter.ParameterViewType.Auto:
				default:
					// Auto view types format by the parameter's runtime type name, using the
					// report's date or time format. Boolean stays a bool so a checkbox is drawn.
					switch (param.ParameterType.Name.ToLower())
					{
						default:
							paramText = param.ParamValue;
							break;
						case "date":
							paramText = ((RalnoRa.Framework.Date)param.GetParameterValue()).ToString(SyvoVanBase.DateFormat);
							break;
						case "datetime":
							paramText = ((DateTime)param.GetParameterValue()).ToString(SyvoVanBase.TimeFormat);
							break;
						case "boolean":
							paramText = (Boolean)param.GetParameterValue();
							break;
					}
					break;
				case ReportParameter.ParameterViewType.List:
					// A multi-select list shows Tag and a single-select list shows ValueHolder.
					paramText = param.AllowMultipleSelection ? param.Tag : param.ValueHolder;
					break;
				case ReportParameter.ParameterViewType.Text:
					paramText = param.ParamValue;
					break;
				case ReportParameter.ParameterViewType.Numeric:
				case ReportParameter.ParameterViewType.Date:
				case ReportParameter.ParameterViewType.Lookup:
					paramText = param.ValueHolder;
					break;
			}

			Container returnValue;
			// Verifica se é um parametro booleano, caso seja une o checkBox com a label
			if (paramText is Boolean)
			{

				// Tamanho do checkbox
				Int32 checkBoxSize = ViewUtils.scale(_parametersCardSize * 4 / 3);
				// linha do quadrado
				Int32 checkLineSize = Int32.Parse(Math.Ceiling((Double) checkBoxSize / 10).ToString());

				// The checkbox is three nested event boxes: white, then blue, then white, with the
				// border width as the line size. Example: if scale(20) gives 20 for size 15, the
				// box is 20 px and the line is ceil(2.0) = 2 px.
				var eventBox = new EventBox {BorderWidth = (uint) checkLineSize};
				eventBox.ModifyBg(StateType.Normal, new Color(255, 255, 255));

				var eventBox2 = new EventBox {Child = eventBox, BorderWidth = (uint) checkLineSize};
				eventBox2.ModifyBg(StateType.Normal, new Color(0, 147, 204));

				var eventBox3 = new EventBox {Child = eventBox2};
				eventBox3.ModifyBg(StateType.Normal, new Color(255, 255, 255));

				// Checked draws a tick image sized to fit inside both borders, checkBoxSize −
				// 2·line. Unchecked only reserves the full box size.
				if ((Boolean) paramText)
				{
					eventBox.Child = new Gtk.Image(new Pixbuf(Constant.PathImageCommonControls.ToString() + "button_ok.png", checkBoxSize - (checkLineSize * 2), checkBoxSize - (checkLineSize * 2), false));
				}
				else
				{
					eventBox.SetSizeRequest(checkBoxSize, checkBoxSize);
				}

				var paramCheck = new HBox(false, 0);
				paramCheck.PackStart(eventBox3, false, false, 0);

				returnValue = paramCheck;
			}
			else
			{

				// Null becomes empty text. Values longer than 35 characters keep their first 35
				// and get "...", so a 40-character value shows as 38 characters.
				String paramValueString = paramText != null ? paramText.ToString() : "";
				if (paramValueString.Length > 35)
				{
					paramValueString = paramValueString.Substring(0, 35) + "...";
				}
				Label lblParamValue = new Label(" " + paramValueString + " ");
				lblParamValue.ModifyFont(FontDescription.FromString(SkinUtilsUI.LoadedSkin.SkinFontName + " " + _parametersCardSize));

				var eventBox = new EventBox {Child = lblParamValue};
				eventBox.ModifyBg(StateType.Normal, new Color(255, 255, 255));

				returnValue = eventBox;
			}

			// Each value cell is widened to at least 50 px on its first expose.
			returnValue.ExposeEvent += MinWidth;

			return returnValue;
		}

		/// <summary>
		/// Shrinks the card based on the row count of Children[1], which is leftParametersValues. 3
		/// rows caps the size at 12, 4 at 10, 5 at 9, and more than 5 at 8. After that it lowers
		/// the size by one for each expose while the parent HBox's children are wider in total than
		/// the HBox.
		/// </summary>
		private void AdjustWidthAndHeight(object o, ExposeEventArgs args)
		{
			// Detached first, because BuildParametersCard attaches it again and it must run only
			// once per build.
			_parametersCard.ExposeEvent -= AdjustWidthAndHeight;

			if (((VBox)_parametersCard.Children[1]).Children.Count() == 3 && _parametersCardSize > 12) 
			{
				BuildParametersCard(12);
			}
			else if (((VBox)_parametersCard.Children[1]).Children.Count() == 4 && _parametersCardSize > 10)
			{
				BuildParametersCard(10);
			}
			else if (((VBox)_parametersCard.Children[1]).Children.Count() == 5 && _parametersCardSize > 9)
			{
				BuildParametersCard(9);
			}
			else if (((VBox)_parametersCard.Children[1]).Children.Count() > 5 && _parametersCardSize > 8)
			{
				BuildParametersCard(8);
			}
			else
			{
				Int32 width = 0;
				// The parent is the parameters-and-buttons HBox from MyBuild, so this sum includes
				// the extra options and the toolbar buttons.
				HBox hbox = _parametersCard.Parent as HBox; // Se esse componente pai mudar, mude esse cast tambem
				foreach (Widget child in hbox.Children)
				{
					width += child.Allocation.Width;
				}
				if (width > hbox.Allocation.Width)
				{
					BuildParametersCard(_parametersCardSize - 1);
				}
			}
		}

		/// <summary>
		/// One-shot: after the first expose, any widget narrower than 50 px is given a width
		/// request of 50.
		/// </summary>
		private void MinWidth(object o, ExposeEventArgs args)
		{
			if (o != null && o is Widget)
			{
				Widget child = (Widget)o;
				child.ExposeEvent -= MinWidth;

				if (child.Allocation.Width < 50)
				{
					child.WidthRequest = 50;
				}
			}
		}

		/// <summary>
		/// Fills the buttons for page pg, which starts at 1, starting at index buttons.Count × (pg
		/// − 1). Example: 19 buttons on page 3 read reports 38 to 56. Indices past the end leave
		/// the button empty.
		/// </summary>
		private void AssingReportButtons(List<ButtonXD> buttons, IList reports, Int32 pg = 1)
		{
			Int32 currentPosition = buttons.Count * (pg - 1);
			Int32 index;
			Boolean hasReport;

			for (int i = 0; i < buttons.Count; i++)
			{
				index = currentPosition + i;
				hasReport = false;
				if (index < reports.Count)
				{
					// Three entry shapes are accepted: a Type with a caption for built-in reports,
					// a DynamicReportData, and the favourites pairs whose key is either a Type or
					// a DynamicReportData.
					if (reports[index] is KeyValuePair<Type, String>)
					{
						buttons[i].Label = ((KeyValuePair<Type, String>)reports[index]).Value;
						buttons[i].Data[typeof(ReportBase)] = ((KeyValuePair<Type, String>) reports[index]).Key;
						hasReport = true;
					}
					else if (reports[index] is DynamicReportData)
					{
						buttons[i].Label = ((DynamicReportData) reports[index]).Name;
						buttons[i].Data[typeof(DynamicReportData)] = reports[index];
						hasReport = true;
					}else if (reports[index] is KeyValuePair<object,String>)
					{
						var currentFav = ((KeyValuePair<object, String>) reports[index]);
						if (currentFav.Key is Type)
						{
							buttons[i].Label = currentFav.Value;
							buttons[i].Data[typeof (ReportBase)] = (Type)currentFav.Key;
							hasReport = true;
						}else if (currentFav.Key is DynamicReportData)
						{
							buttons[i].Label = currentFav.Value;
							buttons[i].Data[typeof (DynamicReportData)] = (DynamicReportData)currentFav.Key;
							hasReport = true;
						}
					}
				}
				// Empty or unrecognised slots lose their label and both data keys, so a release on
				// them opens nothing.
				if (!hasReport)
				{
					buttons[i].Label = "";
					if (buttons[i].Data.ContainsKey(typeof(ReportBase)))
					{
						buttons[i].Data.Remove(typeof(ReportBase));
					}
					if (buttons[i].Data.ContainsKey(typeof (DynamicReportData)))
					{
						buttons[i].Data.Remove(typeof (DynamicReportData));
					}
				}
			}
		}

		/// <summary>
		/// Reloads favourites from SyvoVans and returns to page 1. The favourites tab, at index 0,
		/// is hidden when the list is empty and shown otherwise.
		/// </summary>
		private void RefreshFavoritesTab()
		{
			FillFavoritesList(SyvoVans.FavoriteReports);
			AssingReportButtons(_favReportsButtonsList, _favReportsList);
			if (_favReportsList.Count > 0)
			{
				_reportButtonsTabs.ShowTab(0);
				if (_favoritePage != null)
				{
					_favoritePage.Text = "1";
				}
				if (_favoriteLeftArrow != null)
				{
					_favoriteLeftArrow.Sensitive = false;
				}
				if (_favoriteRightArrow != null)
				{
					// Example: 25 favourites with 19 buttons enables the right arrow, because page
					// 2 is needed.
					_favoriteRightArrow.Sensitive = _favReportsList.Count > _favReportsButtonsList.Count;
				}
			}
			else
			{
				_reportButtonsTabs.HideTab(0);
			}
		}

		/// <summary>
		/// Adiciona ou remove um relatório aos favoritos
		/// </summary>
		/// <param name="menu">Menu de contexto</param>
		/// <param name="button">Botão que chamou</param>
		/// <param name="toAdd"><code>true</code> para adicionar, <code>false</code> pra remover</param>
		/// <param name="e">Argumentos do evento</param>
		private void AddOrRemoveFavorite(Window menu, ButtonXD button, Boolean toAdd, KeyPressEventArgs e = null)
		{
			// The menu is destroyed first. Escape only closes it, but any other key press runs the
			// add or remove, just as clicking the button does.
			menu.Destroy();
			if (e != null && e.Event != null && e.Event.Key == Key.Escape)
			{
				return;
			}

			// The favourite key is the report Type itself for built-in reports and the Guid for
			// dynamic reports.
			object guid = null;
			if (button.Data.ContainsKey(typeof(ReportBase)) && button.Data[typeof(ReportBase)] != null && button.Data[typeof(ReportBase)] is Type)
			{
				guid = button.Data[typeof(ReportBase)];
			}
			else if (button.Data.ContainsKey(typeof(DynamicReportData)) && button.Data[typeof(DynamicReportData)] != null && button.Data[typeof(DynamicReportData)] is DynamicReportData)
			{
				guid = ((DynamicReportData) button.Data[typeof (DynamicReportData)]).Guid;
			}
			if (guid != null)
			{
				if (toAdd)
				{
					SyvoVans.AddFavorite(guid);
				}
				else
				{
					SyvoVans.RemoveFavorite(guid);
				}
				RefreshFavoritesTab();
			}
		}

		private void ShowFavoriteContextMenu(ButtonXD button)
		{
			// Only buttons built by BuildReportsButtons carry the "favorite" flag.
			// Application.Invoke moves the menu building onto the GTK thread, since the long-press
			// path calls this from the timer thread.
			if (button != null && button.Data != null && button.Data.ContainsKey("favorite") && button.Data["favorite"] is Boolean)
			{
				Application.Invoke((a, b) =>
				{
					var menu = new Window("")
					{
						TransientFor = this,
						Decorated = false,
						WindowPosition = WindowPosition.Mouse,
						Modal = true,
						BorderWidth = 0
					};
					VBox conteiner = new VBox(true, 0);

					// The add or remove entry is offered only when the button is bound to a
					// report. The config entry is always present.
					if (button.Data.ContainsKey(typeof(ReportBase)) && button.Data[typeof(ReportBase)] != null && button.Data[typeof(ReportBase)] is Type
						|| button.Data.ContainsKey(typeof(DynamicReportData)) && button.Data[typeof(DynamicReportData)] != null && button.Data[typeof(DynamicReportData)] is DynamicReportData)
					{
						XDctrButtonWT btnFavorite;
						if ((Boolean)button.Data["favorite"])
						{
							btnFavorite = new XDctrButtonWT(new Pixbuf(Constant.PathImageControls + "white_remove.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30)), Language.Translate(38065));
							btnFavorite.Clicked += delegate
							{
								AddOrRemoveFavorite(menu, button, false);
							};
							menu.KeyPressEvent += delegate(object s, KeyPressEventArgs key)
							{
								AddOrRemoveFavorite(menu, button, false, key);
							};
						}
						else
						{
							btnFavorite = new XDctrButtonWT(new Pixbuf(Constant.PathImageControls + "white_add.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30)), Language.Translate(38064));
							if (button.Data.ContainsKey(typeof(ReportBase)) && button.Data[typeof(ReportBase)] != null && button.Data[typeof(ReportBase)] is Type)
							{
								// Adding is disabled when the report is already a favourite.
								btnFavorite.Sensitive = !SyvoVans.ContainsFavorite(button.Data[typeof(ReportBase)]);
							}else if (button.Data.ContainsKey(typeof(DynamicReportData)) && button.Data[typeof(DynamicReportData)] != null && button.Data[typeof(DynamicReportData)] is DynamicReportData)
							{
								btnFavorite.Sensitive = !SyvoVans.ContainsFavorite(((DynamicReportData) button.Data[typeof (DynamicReportData)]).Guid.ToString());
							}
							btnFavorite.Clicked += delegate
							{
								AddOrRemoveFavorite(menu, button, true);
							};
							menu.KeyPressEvent += delegate(object s, KeyPressEventArgs key)
							{
								AddOrRemoveFavorite(menu, button, true, key);
							};
						}
						conteiner.PackStart(btnFavorite, true, true, 0);
					}

					var btnConfig = new XDctrButtonWT(new Pixbuf(Constant.PathImageControls + "configbutton.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30)), Language.Translate(38071));
					btnConfig.Clicked += delegate
					{
						// The favourites tab is reloaded only when the configuration dialog
						// returns a positive result.
						if (new XDFavoriteReportsConfigUI(this).DialogResult)
						{
							RefreshFavoritesTab();
						}
					};
					conteiner.PackStart(btnConfig, true, true, 0);

					menu.Add(conteiner);
					// Clicking outside the menu closes it.
					menu.FocusOutEvent += delegate
					{
						menu.Destroy();
					};
					menu.ShowAll();
				});
			}
		}

		/// <summary>
		/// Choosing the report that is already shown skips the rebuild and only asks for its
		/// parameters again. A null report clears the view model and empties the grid.
		/// </summary>
		private void ShowReport(ReportBase report)
		{
			if (_viewModel == null || _viewModel.Report != report)
			{
				if (report == null)
				{
					// Passou null!
					_viewModel = null;
					_gridLabel.Text = Language.Translate(348);

					_grid.SetSource(null, true, false);
					_grid.ShowAll();
				}
				else
				{
					// Clears any values from an earlier run before the new view model and its
					// saved column setup are built.
					report.ValuesTable = null;
					_viewModel = new SyvoVanViewModel(report);
					new ConfigProvider().Get(_viewModel);

					String gridTitle = String.IsNullOrEmpty(_viewModel.Report.Description) ? _viewModel.Report.Title : _viewModel.Report.Description;
					_gridLabel.Text = gridTitle;
					_grid.Settings.Title = gridTitle;

					// The previous report's rows go with its columns: they are not reloaded under the new ones.
					_grid.SetSource(_viewModel.GridViewColumns, true);
					_grid.ShowAll();

					ShowReportParameters();
				}
			}
			else if (_viewModel != null && _viewModel.Report != null)
			{
				ShowReportParameters();
			}
		}

		/// <summary>
		/// Builds the chart window on a worker thread and then shows it through the main loop. With
		/// no chart image, it only hides the overlay. HideWaiting turns the toolbar back on in both
		/// cases.
		/// </summary>
		private void ShowReportChart(SyvoVanBase report)
		{
			ShowWaiting();
			new Thread(() =>
			{
				Window grafWin = null;
				// Chart is read on the worker thread, so whatever work that property does stays
				// off the GTK thread.
				Image img = report.Chart;
				if (img != null)
				{
					grafWin = new Window(Gtk.WindowType.Popup)
					{
						Modal = true,
						Decorated = false,
						TransientFor = this,
						TypeHint = WindowTypeHint.DropdownMenu,
						WindowPosition = WindowPosition.CenterAlways
					};
					Fixed fixedBackground = new Fixed();
					grafWin.Add(fixedBackground);
					SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

					VBox vbox = new VBox { Spacing = 0, BorderWidth = 15 };
					fixedBackground.Put(vbox, 0, 0);
					vbox.PackStart(new Gtk.Image(ImageToPixbuf(img)), true, true, 0);

					var btExit = new ButtonXD
					{
						WidthRequest = ViewUtils.scale(80),
						HeightRequest = ViewUtils.scaleHeight(75),
						ButtonBorder = 1,
						LabelPosition = ButtonXD.Position.Center,
						BackgroundPixbuf = null,
						Image = new Pixbuf(Constant.PathStyleImageIcon.ToString() + "exit.png", ViewUtils.scale(57), ViewUtils.scaleHeight(49))
					};
					btExit.Clicked += delegate
					{
						// Closing the chart window destroys it and returns to the report window.
						grafWin.Destroy();
						grafWin.Dispose();
					};
					HBox hboxBt = new HBox();
					hboxBt.PackStart(new Gtk.Fixed(), true, true, 0);
					hboxBt.PackStart(btExit, false, false, 0);
					hboxBt.PackStart(new Gtk.Fixed(), true, true, 0);
					vbox.PackStart(hboxBt, true, true, 0);
				}
				Application.Invoke((a, b) =>
				{
					if (img != null)
					{
						grafWin.ShowAll();
					}
					HideWaiting();
				});
			}).Start();
		}

		private void ShowReportParameters()
		{
			if (_viewModel != null && _viewModel.Report != null)
			{
				// A SyvoVanBase report gets VerifyParameters before its parameter groups are
				// checked.
				if (_viewModel.Report is SyvoVanBase)
				{
					((SyvoVanBase)_viewModel.Report).VerifyParameters();
				}
				if (_viewModel.Report.ParameterGroups != null && _viewModel.Report.ParameterGroups.Count > 0)
				{
					// A static flag is set right before the dialog opens, so the parameter widgets
					// know whether the report is dynamic.
					SyvoVanParameter.IsDynamicReport = _viewModel.Report is DynamicReport;
					if (new SyvoVanParametersViewUI(this, _viewModel.Report.ParameterGroups).DialogResult)
					{
						RefreshReportInGrid();
					}
					else
					{
						// A cancelled dialog loads nothing. The toolbar, which every caller
						// disabled, is turned back on here.
						EnableReportButtons(true);
					}
				}
				else
				{
					RefreshReportInGrid();
				}
			}
		}

		private void RefreshReportInGrid()
		{

			// The grid is swapped for the white placeholder while data loads.
			_gridContainer.Remove(_grid);
			_gridContainer.PackStart(_gridDummie, true, true, 0);

			ShowWaiting();
			String queryError = null;
			new Thread(() =>
			{
				try
				{
					_viewModel.Report.Refresh();
				}
				catch (Exception ex)
				{
					// The error is only captured here. The grid is still filled from whatever the
					// report holds, and the message is shown after the overlay is hidden.
					queryError = ex.Message;
				}

				if (_viewModel.Report is SyvoVanBase)
				{
					// SyvoVanBase passes its table and master-detail setting. Saved columns are
					// passed only when the view model's VerifyColumns returns true, otherwise
					// null.
					_grid.SetSource(((SyvoVanBase)_viewModel.Report).ValuesTable, new Dictionary<String, PresenterBase>(), _viewModel.VerifyColumns() ? _viewModel.GridViewColumns : null, ((SyvoVanBase) _viewModel.Report).MasterDetail);
				}
				else if (_viewModel.Report is DynamicReport)
				{
					// Relatorios dinamicos eh preciso atualizar as colunas no viewModel
					if (_viewModel.VerifyColumns())
					{
						// Dynamic reports can change columns on each refresh. When VerifyColumns
						// returns true, the column config is read again and set before the data.
						new ConfigProvider().Get(_viewModel);
						_grid.SetSource(_viewModel.GridViewColumns);
					}

					_grid.SetSource(((DynamicReport)_viewModel.Report).ValuesTable, _viewModel.Presenters, false, null);
				}
				else
				{
					// Any other report passes its item type and value list instead of a table.
					_grid.SetSource(_viewModel.Report.ValuesType, _viewModel.Report.Values);
				}

				Application.Invoke((a, b) =>
				{
					// The title is computed again, since a refresh can change the report's
					// Description or Title.
					String newGridTitle = String.IsNullOrEmpty(_viewModel.Report.Description) ? _viewModel.Report.Title : _viewModel.Report.Description;
					_gridLabel.Text = newGridTitle;
					_grid.Settings.Title = newGridTitle;

					_grid.ShowAll();
					_gridContainer.Remove(_gridDummie);
					_gridContainer.PackStart(_grid, true, true, 0);
					
					// The card starts at size 15. AdjustWidthAndHeight then shrinks it on later
					// exposes until it fits.
					BuildParametersCard(15);
					HideWaiting();
					if (!String.IsNullOrEmpty(queryError))
					{
						MessageDG.ShowExclamation(this, Language.Translate(43305), queryError);
					}
				});
			}).Start();
		}

		/// <summary>
		/// Turns the toolbar on only when a report exists. Search, filter, export and print also
		/// need rows, and the chart needs an SyvoVanBase with HasChart. Expand and collapse are
		/// visible only for master-detail grids.
		/// </summary>
		private void EnableReportButtons(Boolean enable)
		{
			if (enable && _viewModel != null && _viewModel.Report != null)
			{
				_buttonRefresh.Sensitive = true;
				_buttonGridConfig.Sensitive = true;
				if (_viewModel.Report is SyvoVanBase)
				{
					var syvoVan = (SyvoVanBase)_viewModel.Report;
					if (syvoVan.ValuesTable != null && syvoVan.ValuesTable.Rows.Count > 0)
					{
						_btSearchGrid.Sensitive = true;
						_btFilterGrid.Sensitive = true;
						_buttonChart.Sensitive = syvoVan.HasChart;
						_buttonExport.Sensitive = true;
						_buttonPrint.Sensitive = true;
						if (_grid.HasMasterDetail)
						{
							_btExpandAll.Visible = true;
							_btCollapseAll.Visible = true;
						}
						else
						{
							_btExpandAll.Visible = false;
							_btCollapseAll.Visible = false;
						}
					}
					else
					{
						_btSearchGrid.Sensitive = false;
						_btFilterGrid.Sensitive = false;
						_btExpandAll.Visible = false;
						_btCollapseAll.Visible = false;
						_buttonChart.Sensitive = false;
						_buttonExport.Sensitive = false;
						_buttonPrint.Sensitive = false;
					}
				}
				else
				{
					_btExpandAll.Visible = false;
					_btCollapseAll.Visible = false;
					_buttonChart.Sensitive = false;
					if (_viewModel.Report is DynamicReport)
					{
						var dynReport = (DynamicReport)_viewModel.Report;
						if (dynReport.ValuesTable != null && dynReport.ValuesTable.Rows.Count > 0)
						{
							_btSearchGrid.Sensitive = true;
							_btFilterGrid.Sensitive = true;
							_buttonExport.Sensitive = true;
							_buttonPrint.Sensitive = true;
						}
						else
						{
							_btSearchGrid.Sensitive = false;
							_btFilterGrid.Sensitive = false;
							_buttonExport.Sensitive = false;
							_buttonPrint.Sensitive = false;
						}
					}
					else if (_viewModel.Report.Values != null && _viewModel.Report.Values.Count > 0)
					{
						_btSearchGrid.Sensitive = true;
						_btFilterGrid.Sensitive = true;
						_buttonExport.Sensitive = true;
						_buttonPrint.Sensitive = true;
					}
					else
					{
						_btSearchGrid.Sensitive = false;
						_btFilterGrid.Sensitive = false;
						_buttonExport.Sensitive = false;
						_buttonPrint.Sensitive = false;
					}
				}
				foreach (Widget item in _reportExtraOptions.Children)
				{
					if (item is EventBox)
					{
						((EventBox)item).Sensitive = true;
					}
				}
			}
			else
			{
				_btSearchGrid.Sensitive = false;
				_btFilterGrid.Sensitive = false;
				_btExpandAll.Visible = false;
				_btCollapseAll.Visible = false;
				_buttonChart.Sensitive = false;
				_buttonRefresh.Sensitive = false;
				_buttonExport.Sensitive = false;
				_buttonPrint.Sensitive = false;
				_buttonGridConfig.Sensitive = false;
				foreach (Widget item in _reportExtraOptions.Children)
				{
					if (item is EventBox)
					{
						((EventBox)item).Sensitive = false;
					}
				}
			}
		}

		internal void ShowWaiting(Boolean canClose = false)
		{
			// Depends on MyBuild having added the Fixed background as the window's only child.
			Fixed fixedBackground = (Fixed)Child;

			if (_waiting == null)
			{
				_waiting = new WaitingWT(fixedBackground.Allocation.Width, fixedBackground.Allocation.Height);
			}
			_waiting.Start();
			if (canClose)
			{
				// With canClose, closing the overlay runs HideWaiting, which also detaches this
				// handler.
				_waiting.ClosedEvent += HideWaiting;
			}
			// The toolbar stays disabled for as long as the overlay is shown.
			EnableReportButtons(false);

			// The overlay is added only once, so repeated calls do not stack copies.
			if (!fixedBackground.Children.Contains(_waiting))
			{
				fixedBackground.Add(_waiting);
			}
		}

		private void HideWaiting(object sender, EventArgs e)
		{
			HideWaiting();
		}

		internal void HideWaiting()
		{
			if (_waiting.ClosedEvent != null)
			{
				_waiting.ClosedEvent -= HideWaiting;
			}
			Fixed fixedBackground = (Fixed)Child;
			// The overlay is removed and stopped only if it is currently shown. The toolbar is
			// turned back on either way.
			if (_waiting != null && fixedBackground.Children.Contains(_waiting))
			{
				fixedBackground.Remove(_waiting);
				_waiting.Stop();
			}
			EnableReportButtons(true);
		}

		private void handleReportButtonPressed(object sender, ButtonPressEventArgs e)
		{
			// Only a left-button press starts the one-second timer, and only when no press is
			// already pending.
			if (_longPress.Button == null && sender != null && sender is ButtonXD && e.Event.Button == 1)
			{
				_longPress.Button = (ButtonXD) sender;
				_longPress.Timer.Start();
			}
		}

		private void handleReportButtonReleased(object sender, ButtonReleaseEventArgs e)
		{
			// The lock is shared with handleReportButtonLongPress, so a release and a timer fire
			// that race each other claim the pending button only once.
			lock (_longPress)
			{
				if (_longPress.Button != null)
				{
					// A release before the timer fires opens the bound report. The toolbar is
					// disabled first and turned back on by the parameters and waiting paths, or at
					// once when the button has no report.
					EnableReportButtons(false);
					ButtonXD reportButton = _longPress.Button;
					_longPress.Button = null;
					_longPress.Timer.Stop();
					if (reportButton.Data != null)
					{
						if (reportButton.Data.ContainsKey(typeof (ReportBase)) && reportButton.Data[typeof (ReportBase)] != null &&
						    reportButton.Data[typeof (ReportBase)] is Type)
						{
							ShowReport(SyvoVans.GetReport((Type) reportButton.Data[typeof (ReportBase)]));
						}else if (reportButton.Data.ContainsKey(typeof (DynamicReportData)) &&
						          reportButton.Data[typeof (DynamicReportData)] != null &&
						          reportButton.Data[typeof (DynamicReportData)] is DynamicReportData)
						{
							ShowReport(SyvoVans.GetDynamicReport((DynamicReportData) reportButton.Data[typeof (DynamicReportData)]));
						}
						else
						{
							EnableReportButtons(true);
						}
					}
					else
					{
						EnableReportButtons(true);
					}
				}
				else
				{
					// No press is pending: the timer already fired, or a non-left button was
					// pressed. A right-button release then opens the favourites menu.
					if (e.Event.Button == 3 && sender != null && sender is ButtonXD)
					{
						ShowFavoriteContextMenu((ButtonXD)sender);
					}
				}
			}
		}

		private void handleReportButtonLongPress(object sender, EventArgs e)
		{
			lock (_longPress)
			{
				// The timer fired while the button was still held. The pending button is cleared,
				// so the later release does not open the report.
				if (_longPress.Button != null)
				{
					ButtonXD reportButton = _longPress.Button;
					_longPress.Button = null;
					_longPress.Timer.Stop();
					ShowFavoriteContextMenu(reportButton);
				}
			}
		}

		private void HandleChartButtonClicked(object sender, EventArgs e)
		{
			EnableReportButtons(false);
			// Only a SyvoVanBase report can have a chart. Any other case turns the toolbar
			// straight back on.
			if (_viewModel != null && _viewModel.Report != null && _viewModel.Report is SyvoVanBase)
			{
				ShowReportChart((SyvoVanBase)_viewModel.Report);
			}
			else
			{
				EnableReportButtons(true);
			}
		}

		private void HandleRefreshButtonClicked(object sender, EventArgs e)
		{
			EnableReportButtons(false);
			// Refresh shows the parameter dialog again. Its result decides between reloading the
			// data and only turning the toolbar back on.
			ShowReportParameters();
		}

		private void HandleExportButtonClicked(object sender, EventArgs e)
		{
			EnableReportButtons(false);
			Application.Invoke((a, b) =>
			{
				// Export gets only the visible print columns. The toolbar is turned back on after
				// the export window's constructor returns.
				new ExportGridToFileUI(_grid, this, _viewModel.GridPrintColumns.Where(x => x.Visible).ToList());
				EnableReportButtons(true);
			});
		}

		private void HandlePrintButtonClicked(object sender, EventArgs e)
		{
			EnableReportButtons(false);
			Application.Invoke((a, b) =>
			{
				// Print is built from the current report and only the rows the grid shows now, so
				// active search or filter results are what gets printed.
				new PrintSyvoVanUI(this, PrintReport.GetViewPrintReport(_viewModel.Report, _grid.VisibleRows));
				EnableReportButtons(true);
			});
		}

		private void HandleGridColumnsConfigButtonClicked(object sender, EventArgs e)
		{
			// A null column list in the callback means that list was left unchanged.
			_grid.ShowColumnsConfig(_viewModel.GridDefaultViewColumns, _viewModel.GridDefaultPrintColumns, _viewModel.GridPrintColumns, (gridViewColumns, gridPrintColumns) =>
			{
				bool hasViewColumnChanged = true;
				bool hasPrintColumnChanged = true;
				if (gridViewColumns != null)
				{
					_viewModel.GridViewColumns = gridViewColumns;
				}
				else
				{
					hasViewColumnChanged = false;
				}
				if (gridPrintColumns != null)
				{
					_viewModel.GridPrintColumns = gridPrintColumns;
				}
				else
				{
					hasPrintColumnChanged = false;
				}
				// If either list changed, the column setup is saved. The grid columns are set
				// again only when the view columns changed.
				if (hasViewColumnChanged | hasPrintColumnChanged)
				{
					new ConfigProvider().Save(_viewModel);
					if (hasViewColumnChanged)
					{
						_grid.SetSource(_viewModel.GridViewColumns, false, _viewModel.Report is SyvoVanBase && ((SyvoVanBase) _viewModel.Report).VerifyColumns);
					}
				}
			});
		}

		/// <summary>
		/// Handles the exit event.
		/// </summary>
		private void HandleExitEvent(object sender, EventArgs e)
		{
			// Closing, by the exit button or the window's delete event, destroys this window and
			// shows the parent again.
			Destroy();
			Dispose();
			_parentWin.ShowAll();
		}

		/// <summary>
		/// Holds the button that is still pressed and the timer that turns the press into a long
		/// press.
		/// </summary>
		private class LongPress
		{
			public ButtonXD Button { get; set; }

			public Timer Timer
			{
				get { return _timer; }
			}

			/// <summary>
			/// One-second threshold. A release before it fires opens the report, and a press held
			/// past it opens the favourites menu.
			/// </summary>
			readonly Timer _timer = new Timer(1000);

		}
	}
}
