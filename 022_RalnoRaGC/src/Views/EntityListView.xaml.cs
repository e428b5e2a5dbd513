/*
 * Shows a list of one model type's entities in a DevExpress grid and acts as the screen half of an
 * EntityListViewModel. The constructor subscribes to many view-model events, and each handler
 * either opens a modal window or reads or writes grid state for the view model. The first Loaded
 * event loads configuration and data, then captures the starting grid layout as a Base64 string;
 * every later layout save or restore passes through that same string form. Export and quick print
 * copy the visible columns and visible rows into a new, detached GridControl, so the on-screen
 * grid is left as it was. Close saves settings in the background and, for view types that are not
 * cached, detaches from the view model and raises ViewClosed.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using DevExpress.Xpf.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using RalnoRa.GC.Core.Model;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using RalnoRa.GC.Views.CustomControls;
using System.Windows.Data;
using RalnoRa.GC.Core.Presenter;
using DevExpress.Xpf.Printing;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.License;
using RalnoRa.GC.Utils.ProgressDialog;
using DevExpress.XtraPrinting;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Presenter;
using DevExpress.Xpf.Core;
using static RalnoRa.Business.LiveScriptManager;
using System.Windows.Media.Animation;
using RalnoRa.Business;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Views
{
	public partial class EntityListView : UserControl, IView<EntityListViewModel>, IDisposable
    {
		/// <summary>
		/// Raised at most once per subscription set, because OnViewClosed sets the event to null
		/// right after invoking it.
		/// </summary>
		public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Image sources that ImgButtonLabel switches between when the info panel collapses (up) or
        /// expands (down).
        /// </summary>
        private BitmapImage _arrow_slide_up;
        private BitmapImage _arrow_slide_down;

        private IInputElement _entityListSearchBox;
        private EntityListViewModel _viewModel;
        /// <summary>
        /// Whether info row 2 of EntityListParent is expanded; Button_Click flips it, and the
        /// background save in SaveSettings reads it.
        /// </summary>
        private bool _isLabel_InfoVisible;
        /// <summary>
        /// Expanded height of the info row, kept while the row is collapsed to 29 px so expanding
        /// can restore it; 0 means no saved height, which LoadSettings turns into 150.
        /// </summary>
        private double _previousHeightLabel_Info = 0;

        /// <summary>
        /// Layout captured once in the first Loaded, after data is loaded but before saved settings
        /// and views are applied; both the GetOriginalGridSettings and GetLayoutSettings handlers
        /// return it.
        /// </summary>
        private string _originalGridSettings;
        /// <summary>
        /// Created in the first Loaded under the key
        /// "&lt;ModelTypeName&gt;.EntityList.LabelInfoSettings"; holds the height and visibility of
        /// the info panel.
        /// </summary>
        private LabelInfoSettings _labelInfoSettings;

        /// <summary>
        /// This control's own Resources, searched by LoadInfoTemplates for a
        /// "&lt;ModelTypeName&gt;_InfoTemplate" entry.
        /// </summary>
        private ResourceDictionary _infoDataTemplates;
        /// <summary>
        /// Page settings for quick print: loaded from the view model before each print, applied to
        /// both links, and saved after the preview closes.
        /// </summary>
        private QuickPrintSettings _quickPrintPageSettings;

        /// <summary>
        /// Edits the sensitive-data configuration of the model type in a dialog. Accept saves it;
        /// Cancel calls LoadSavedData so edits made in the dialog to the shared config object are
        /// dropped.
        /// </summary>
        private void viewModel_OpenSensitiveDataConfigViewRequest(object sender, EventArgs e)
        {
            var sensitiveDataConfig = SensitiveDataManager.GetData(_viewModel.BaseViewModel.ModelType);
            var view = new CustomControls.GenericDialogView(new SensitiveDataConfigView(sensitiveDataConfig), RalnoRa.Utils.Localization.Language.Translate(41325), (window) =>
            {
                sensitiveDataConfig.Save();
                window.DialogResult = true;
            }, (window) =>
                {
                    sensitiveDataConfig.LoadSavedData();
                    window.DialogResult = false;
                }, null, true, false){
                MinWidth = 270,
                MaxWidth = 300,
                MinHeight = 100,
                MaxHeight = 700
            };
            view.ShowDialog();
        }

		/// <summary>
		/// The list screen of the view model (as its factory makes it): the view answers the view
		/// model's requests, and the first load runs once the grid is loaded.
		/// </summary>
		public EntityListView(EntityListViewModel viewModel)
		{
			// The view model is stored before InitializeComponent, and Resources is read only
			// after it, because the XAML resources exist only once the component is initialized.
			_viewModel = viewModel;
			InitializeComponent();
			DataContext = _viewModel;
			_infoDataTemplates = Resources;
			_quickPrintPageSettings = new QuickPrintSettings();

			// Each request from the view model becomes a handler here. Close detaches the handlers
			// it lists by name when the view type is not cached, so a handler added here stays
			// attached unless it is also listed there.
			_viewModel.PropertyChanged += _viewModel_PropertyChanged;
			_viewModel.RefreshData += RefreshDataGrid;
			_viewModel.MenuChanged += viewModel_MenuChanged;
			_viewModel.NewPrintLayoutRequest += viewModel_NewPrintLayoutRequest;
			_viewModel.ManageFiltersRequest += viewModel_ManageFiltersRequest;
			_viewModel.SaveActualFilterRequest += viewModel_SaveActualFilterRequest;
			_viewModel.ExportRequest += viewModel_ExportRequest;
			_viewModel.GetVisibleDataRequest += viewModel_GetVisibleData;
			_viewModel.ManageViewsRequest += viewModel_ManageViewsRequest;
			_viewModel.SaveActualViewRequest += viewModel_SaveActualViewRequest;
			_viewModel.UpdateViewRequest += viewModel_UpdateViewRequest;
			_viewModel.QuickFilterRequest += QuickFilterRequest;
			_viewModel.TotalSummaryConfigRequest += TotalSummaryConfigRequest;
			_viewModel.SetGridSettings += _viewModel_SetGridSettings;
			_viewModel.SortColumnsRequest += SortColumnsRequest;
			_viewModel.GetOriginalGridSettings += _viewModel_GetOriginalGridSettings;
			_viewModel.ShowDynamicGridFieldsRequest += _viewModel_ShowDynamicGridFieldsRequest;
			_viewModel.GetLayoutSettings += _viewModel_GetLayoutSettings;
			_viewModel.QuickPrintRequest += _viewModel_QuickPrintRequest;
			_viewModel.SetGridColumnsName += _viewModel_SetGridColumnsName;
			_viewModel.GetXLS += GetXLSStream;
			_viewModel.ClearSearchString += _viewModel_ClearSearchString;
			_viewModel.ShowBulkGeoLocalize += ShowBulkGeoLocalize;
			_viewModel.PrintLayoutOptsRequest += _viewModel_PrintLayoutOptsRequest;
			_viewModel.OpenSensitiveDataConfigViewRequest += viewModel_OpenSensitiveDataConfigViewRequest;
			_viewModel.RequestScriptEditor += RequestScriptEditor;
			_viewModel.ConsentmentQuestionsRequest += _viewModel_ConsentmentQuestionsRequest;
			// Clipboard paste into the grid is routed to the import dialog only when the presenter
			// implements ISwiftImport; Close removes the handler under the same test.
			if (_viewModel.BasePresenter is ISwiftImport)
			{
				EntityList.PastingFromClipboard += EntityList_PastingFromClipboard;
			}

			// EntityListView_Loaded unhooks itself, so the first-load work runs once even if the
			// control raises Loaded again, for example after being re-hosted.
			Loaded += EntityListView_Loaded;
		}

		private void _viewModel_ClearSearchString(object sender, EventArgs e)
		{
			EntityList.View.SearchString = String.Empty;
		}

        /// <summary>
        /// Shows the printing options dialog built from the event arguments; any changes are
        /// carried back through e.
        /// </summary>
        private void _viewModel_PrintLayoutOptsRequest(object sender, PrintLayoutOptsRequestEventArgs e)
        {
            PrintingOptionsView viewOpts = new PrintingOptionsView(e);
            viewOpts.ShowDialog();
        }

        private void RequestScriptEditor(object sender, LiveScriptArgs e){
            ScriptEditorView scripteditor = new ScriptEditorView(e.InterfaceType, e.EntityType);
            scripteditor.ShowDialog();
        }

		/// <summary>
		/// Opens the import dialog pre-filled from the clipboard and reloads the list only when the
		/// dialog ends with true.
		/// </summary>
		private void EntityList_PastingFromClipboard(object sender, PastingFromClipboardEventArgs e)
		{
            var importWindow = new SwiftImportApplyView((ISwiftImport)((ViewModelBase)_viewModel).BasePresenter);
            importWindow.GetFromClipboard();
            if (importWindow.ShowDialog() == true)
			{
				_viewModel.OnRefreshData();
			}
		}

        /// <summary>
        /// ShowDialog returning true or null both count as confirmation here; only an explicit
        /// false leaves SelectedQuestions unset and Handled false.
        /// </summary>
        private void _viewModel_ConsentmentQuestionsRequest(object sender, ConsentmentQuestionsEventArgs e)
        {
            var viewModel = new ConsentmentQuestionsViewModel(e);
            var view = new CustomControls.GenericDialogView(new UserControls.ConsentmentQuestionsUC(viewModel), RalnoRa.Utils.Localization.Language.Translate(41326))
            {
                MaxWidth = 1280,
                MinWidth = 400,
                MaxHeight = 800,
                MinHeight = 180
            };
            if (view.ShowDialog() != false)
            {
                e.SelectedQuestions = viewModel.GetQuestionsValue();
                e.Handled = true;
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Order matters: the label-info settings and dynamic grid fields are loaded before
        /// LoadData so the columns exist, and the search control is read only after the data and
        /// template are in place. The original layout is taken before LoadSettings and LoadViews,
        /// so it reflects the default columns rather than a saved view.
        /// </summary>
        private void EntityListView_Loaded(object sender, RoutedEventArgs e)
        {
            _labelInfoSettings = new LabelInfoSettings(_viewModel.ModelType.Name + ".EntityList.LabelInfoSettings");
			// Reads the dynamic field configuration of the model type into dgfc before the view
			// model rebuilds its columns from it.
			DynamicGridFieldsConfiguration dgfc = new DynamicGridFieldsConfiguration(_viewModel.ModelType, "");
			new DynamicGridFieldsConfigProvider().Get(dgfc);
			List<IConfig> config = new List<IConfig>();
			config.Add(_labelInfoSettings);
			new ConfigProvider().Load(config);
			_viewModel.UpdateDynamicFields(dgfc);
			LoadData();

            LoadInfoTemplates();

            _entityListSearchBox = EntityList.View.SearchControl;

            _originalGridSettings = SaveGridLayoutToBase64();

            LoadSettings();
            _viewModel.LoadViews();
            _viewModel.OnViewLoaded();


            Loaded -= EntityListView_Loaded;
        }

        /// <summary>
        /// Loads the list, names the columns, and hides the loading panel. When at least one entity
        /// exists, it selects the first entity and the first column; an empty or null list leaves
        /// the selection as it is.
        /// </summary>
        public void LoadData()
		{
			_viewModel.LoadListData();
            SetGridColumnsName();
			EntityList.ShowLoadingPanel = false;
			if (_viewModel != null && _viewModel.EntityList != null && _viewModel.EntityList.Count > 0)
			{
				_viewModel.SelectedEntity = _viewModel.EntityList[0];
				if (EntityList.Columns.Count > 0)
				{
					EntityList.CurrentColumn = EntityList.Columns[0];
				}
			}

        }

        /// <summary>
        /// Binds the info panel to the model type's template, if the resources have one. Without
        /// one, info row 2 drops to 0 px and the splitter is hidden. Focus goes back to the grid in
        /// both cases; Show calls this again each time the view is shown.
        /// </summary>
        public void LoadInfoTemplates()
        {
            object dataTemplate = null;
            if (_viewModel.ModelType != null)
            {
                dataTemplate = _infoDataTemplates[_viewModel.ModelType.Name + "_InfoTemplate"];
            }
            if (dataTemplate != null)
            {
                LabelInfoContent.ContentTemplate = dataTemplate as DataTemplate;
            }
            else
            {
                LabelInfoContent.Content = null;
                EntityListParent.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
                GridSplitter.Visibility = Visibility.Hidden;
            }
            EntityList.Focus();
            Keyboard.Focus(EntityList);
        }

        /// <summary>
        /// Derives a control name for each column from its FieldName: dots become underscores, and
        /// a leading digit gets an "f_" prefix, since a name cannot start with a digit. For
        /// example, "Address.City" gives "Address_City" and "1Total.Sum" gives "f_1Total_Sum".
        /// </summary>
        private void SetGridColumnsName()
        {
            foreach (GridColumn column in EntityList.Columns)
            {
                try
                {
                    int o;
                    if (int.TryParse(column.FieldName.Substring(0, 1), out o))
                         column.Name = "f_" +
                         column.FieldName.Replace(".", "_");
                    else
                        column.Name = column.FieldName.Replace(".", "_");
                }
                catch { }
            }
        }

        /// <summary>
        /// Serializes the grid layout with SaveLayoutToStream and returns the bytes as Base64;
        /// GetLayoutSettings and quick print turn such strings back into a stream to restore a
        /// layout.
        /// </summary>
        private string SaveGridLayoutToBase64()
        {
            string str = string.Empty;
            using (MemoryStream stream = new MemoryStream())
            {
                EntityList.SaveLayoutToStream(stream);
                str = System.Convert.ToBase64String(stream.ToArray());
            }
            return str;
        }

        /// <summary>
        /// Lets the view model pull the current on-screen layout into GridSettings on demand.
        /// </summary>
        private void _viewModel_SetGridSettings(object sender, EventArgs e)
        {
            _viewModel.GridSettings = SaveGridLayoutToBase64();
        }

        private string _viewModel_GetOriginalGridSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }

		/// <summary>
		/// Rebuilds the ribbon from the changed menu; a null ChangedMenu leaves the ribbon as it
		/// is.
		/// </summary>
		private void viewModel_MenuChanged(object sender, EntityListMenuChangedEventArgs e)
		{
			if (e.ChangedMenu != null)
			{
				RibbonBuilder.Refresh(MainRibbon, e.ChangedMenu, new Tuple<string, string>(_viewModel.ViewId, _viewModel.GetType().GetClassDisplayName()));
				
			}
		}

		/// <summary>
		/// Asks for a new layout name and types. If the dialog is cancelled, e.Handled stays false,
		/// so the view model can tell that nothing was chosen.
		/// </summary>
		private void viewModel_NewPrintLayoutRequest(object sender, NewPrintLayoutEventArgs e)
		{
			LayoutNameRequestView dlg = new LayoutNameRequestView(_viewModel.Layouts);
			if (dlg.ShowDialog() == true)
			{
				e.Handled = true;
				e.Name = dlg.LayoutName;
				e.ProjectType = (LayoutProjectType)dlg.ProjectType;
                e.LayoutType = (LayoutTypes)dlg.LayoutType;
			}
		}

		private void viewModel_ManageFiltersRequest(object sender, EventArgs e)
		{
			FilterManagerView viewManager = new FilterManagerView(_viewModel);
			viewManager.ShowDialog();
		}

		/// <summary>
		/// Opens the filter manager in save mode, seeded with the grid's current filter, so the
		/// active filter can be stored under a name.
		/// </summary>
		private void viewModel_SaveActualFilterRequest(object sender, EventArgs e)
		{
			FilterManagerView viewManager = new FilterManagerView(_viewModel, false, _viewModel.GridFilter);
			viewManager.ShowDialog();
		}

		/// <summary>
		/// Views are stored per model type under the key
		/// "&lt;ModelTypeName&gt;.EntityList.InitialView".
		/// </summary>
		private void viewModel_ManageViewsRequest(object sender, EventArgs e)
		{
			ViewManagerView nv = new ViewManagerView(_viewModel, _viewModel.ModelType, _viewModel.ModelType.Name + ".EntityList.InitialView", true);
			nv.ShowDialog();
		}

		/// <summary>
		/// Passes the grid itself to the save dialog so the dialog can read the current layout,
		/// columns and sorting from it.
		/// </summary>
		private void viewModel_SaveActualViewRequest(object sender, EventArgs e)
		{
			SaveActualView sav = new SaveActualView(_viewModel, _viewModel.ModelType,
				EntityList, _viewModel.ModelType.Name + ".EntityList.InitialView");
			sav.ShowDialog();
		}

		/// <summary>
		/// Dispatcher.Invoke runs synchronously on the UI thread, so a caller on another thread
		/// finds VisibleData filled in when the event returns; the grid can only be read on the UI
		/// thread.
		/// </summary>
		private void viewModel_GetVisibleData(object sender, ConsentmentQuestionsEventArgs e)
		{
			 Dispatcher.Invoke(() =>
			 {
				_viewModel.VisibleData = GetVisibleData(e);
            });

            
        }

		/// <summary>
		/// Exports only when the grid's view is a TableView. For "XLS" the dialog offers a second
		/// filter entry, .xlsx, and choosing it (FilterIndex 2) switches the export type to "XLSX".
		/// The file is written only when the dialog returns OK.
		/// </summary>
		private void viewModel_ExportRequest(object sender, ExportEventArgs e)
		{
			if (EntityList.View is TableView tableView)
			{
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.DefaultExt = e.ExportType.ToLower();
				dlg.Title = RalnoRa.Utils.Localization.Language.Translate(36053) + e.ExportType;
				dlg.InitialDirectory = @"C:\GC_Exports";

				if (e.ExportType.ToLower() == "xls")
				{
					dlg.Filter = "(." + e.ExportType.ToLower() + ")|*." + e.ExportType.ToLower() + "|(.xlsx)|*.xlsx";
				}
				else
					dlg.Filter = "(." + e.ExportType.ToLower() + ")|*." + e.ExportType.ToLower();

				var result = dlg.ShowDialog();

				if (e.ExportType == "XLS" && dlg.FilterIndex == 2)
				{
					e.ExportType = "XLSX";
				}

				if (result.ToString() == "OK")
				{
					Export(e.ExportType, dlg.FileName, e.ConsentmentQuestionsArgs);
				}
			}
		}

		/// <summary>
		/// Re-applies the stored layout of the currently applied view. SingleOrDefault throws if
		/// two views share that ViewID; when none matches, nothing happens.
		/// </summary>
		private void viewModel_UpdateViewRequest(object sender, EventArgs e)
		{
            var actualLayout = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));
            if (actualLayout != null)
            {
                GetLayoutSettings(actualLayout);
            }
		}

		/// <summary>
		/// Builds the ribbon again whenever the view model reports a change to "Menu", using the
		/// ribbon menu's caption as its title.
		/// </summary>
		private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Menu")
			{
				if (_viewModel.RibbonMenu != null)
				{
					RibbonBuilder.BuildRibbon(MainRibbon, _viewModel.RibbonMenu, _viewModel.RibbonMenu.Caption, new Tuple<string, string>(_viewModel.ViewId, _viewModel.RibbonMenu.Caption));
				}
			}
		}

		/// <summary>
		/// The dialog edits the view model's columns and the grid view directly;
		/// DynamicGridFieldsView_Closed then reloads the dynamic fields and refreshes the grid.
		/// </summary>
		private void _viewModel_ShowDynamicGridFieldsRequest(object sender, EventArgs e)
		{
			Window dynamicWindow = new DynamicGridFieldsView(_viewModel.ModelColumns, EntityList.View,	_viewModel.ModelType, "");
			dynamicWindow.Closed += DynamicGridFieldsView_Closed;
			dynamicWindow.ShowDialog();
		}

		private string _viewModel_GetLayoutSettings(object sender, EventArgs e)
		{
			return _originalGridSettings;
		}

		/// <summary>
		/// Prints what the screen shows. It copies the visible columns and visible rows into a
		/// detached grid, copies the screen layout onto it, and measures the total column width
		/// against the printable page width. If the columns are too wide, the user is asked whether
		/// to change the view (Yes), print anyway (No), or stop (Cancel).
		/// </summary>
		private void _viewModel_QuickPrintRequest(object sender, EventArgs e)
		{
            CancellationTokenSource wc = null;
            
            wc = MessageDispatcher.ShowWaitingDialog(RalnoRa.Utils.Localization.Language.Translate(40073), true);
			ObservableCollection<Column> list = _viewModel.ModelType.GetOriginalColumns();
			// ToDictionary throws if two grid columns share a FieldName; that exception is not
			// caught here.
			Dictionary<string, GridColumn> grid = EntityList.Columns.ToDictionary(x => x.FieldName, y => y);

			List<Column> print = new List<Column>();

			// Keeps only the model columns that are visible in the grid, taking their on-screen
			// width and position, so the printout follows the screen.
			foreach (Column c in list)
			{
				if (grid.ContainsKey(c.FieldName))
				{
					if (grid[c.FieldName].Visible)
					{
						c.Visible = true;
						c.Width = grid[c.FieldName].ActualWidth;
						c.VisibleIndex = grid[c.FieldName].VisibleIndex;
						print.Add(c);
					}
				}
			}
            

            IList gData = GetVisibleData();

			// The rows in gData are copies made by GetVisibleData, so clearing sensitive fields
			// affects only what is printed, not the grid's rows.
			SensitiveDataManager.ClearSensitiveDataToExport(_viewModel.ModelType, gData);

            var view = new TableView
            {
                AllowFixedColumnMenu = true,
                Style = (Style) FindResource("EntityViewStyle"),
                PrintColumnHeaderStyle = (Style) FindResource("HeaderStyle"),
                PrintGroupRowStyle = (Style) FindResource("GroupRowStyle"),
                PrintGroupFooterStyle = (Style) FindResource("GroupFooterStyle"),
                PrintCellStyle = (Style) FindResource("CellStyle"),
                PrintTotalSummaryStyle = (Style) FindResource("TotalSummaryStyle"),
                PrintFixedTotalSummaryStyle = (Style) FindResource("FixedTotalSummaryStyle")
            };
            var grd = new GridControl
            {
                ColumnGeneratorStyle =
                    new ColumnGeneratorConverter().Convert(_viewModel.ColumnGenerator, null, null, null) as Style,
                ColumnsSource = print,
                ItemsSource = gData,
                View = view
            };

            // Loaded from the CellTemplates pack URI to get the print style for
            // amount-with-currency cells.
            var cellTemplatesRd = new ResourceDictionary
            {
                Source = new Uri("/RalnoRa.GC;component/DataTemplates/CellTemplates.xaml",
                    UriKind.RelativeOrAbsolute)
            };

            // Columns tagged with AmountWithCurrencyFieldCellTemplateAttribute get the dedicated
            // print cell style, but only when the dictionary holds a Style under that key.
            foreach (var column in grd.Columns)
            {
                if (column.Tag is AmountWithCurrencyFieldCellTemplateAttribute
                    && cellTemplatesRd.Contains("cell_amount_w_currencyField_printingStyle")
                    && cellTemplatesRd["cell_amount_w_currencyField_printingStyle"] is Style)
                {
                    column.PrintCellStyle = cellTemplatesRd["cell_amount_w_currencyField_printingStyle"] as Style;
                }
            }


            // Copies the on-screen layout onto the print grid; Position is reset to 0 because
            // saving leaves the stream at its end.
            using (Stream stream = new MemoryStream())
            {
                EntityList.SaveLayoutToStream(stream);
                stream.Position = 0L;
                grd.RestoreLayoutFromStream(stream);
            }

            // gData already holds only the visible rows, so filter criteria are cleared on the
            // print grid to print every one of them.
            grd.FilterCriteria = null;
            // A throwaway link over an empty grid, with the saved page settings applied, is used
            // only to read the printable page width.
            PrintableControlLink link = new PrintableControlLink((TableView)new GridControl {View = new TableView()}.View);
            _quickPrintPageSettings.LoadSettings(_viewModel);
            _quickPrintPageSettings.FillSettings(link);
            link.CreateDocument(true);
            var pageWidth = link.PrintingSystem.PageBounds.Width;

            // Starts as No, so when the columns fit on the page no question is asked and the
            // preview opens directly.
            RalnoRa.Framework.MessageResult result = RalnoRa.Framework.MessageResult.No;
			bool hasON = true;
			double summaryWidth = 0;
			// Adds up data widths, skipping NaN, while the running total is within the page width.
			// For example, with a page width of 1000 and columns of 400, 400, 300 and 200, the
			// fourth pass sees 1100 and sets hasON to false.
			foreach (GridColumn item in grd.Columns)
			{
				if (summaryWidth <= pageWidth)
				{
					if (!Double.NaN.Equals(item.ActualDataWidth))
					{
						summaryWidth += item.ActualDataWidth;
					}
				}
				else
				{
					hasON = false;
					break;
				}
			}
			// Closes the waiting dialog before any question box appears.
			wc.Cancel();
            
			if (!hasON)
			{
				result = MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(37234),
						RalnoRa.Utils.Localization.Language.Translate(33641), MessageButton.YesNoCancel, MessageImage.Question);
			}
			if (result == RalnoRa.Framework.MessageResult.No)
			{
				DocumentPreviewWindow preview = new DocumentPreviewWindow();
				preview.WindowState = WindowState.Maximized;
                preview.Title = RalnoRa.Utils.Localization.Language.Translate(37233);
				PrintableControlLink print_link = new PrintableControlLink(view);
				print_link.ReportHeaderTemplate = (DataTemplate)this.Resources["pageHeader"];
                // When the applied view's name equals the localized text 33098, the title is used
                // as the header without asking. For any other view, the user chooses between the
                // view's name and the title.
                if (_viewModel.AppliedViewName == RalnoRa.Utils.Localization.Language.Translate(33098))
                {
                    print_link.ReportHeaderData = _viewModel.Title;
                }
                else if(MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(38373), RalnoRa.Utils.Localization.Language.Translate(38374), MessageButton.YesNo, MessageImage.Question)== MessageResult.Yes)
                {
                    print_link.ReportHeaderData = _viewModel.AppliedViewName;
                }
                else
                {
                    print_link.ReportHeaderData = _viewModel.Title;
                }
                print_link.PageFooterTemplate = (DataTemplate)this.Resources["pageFooter"];
				print_link.PageFooterData = _viewModel;
                
                // The same page settings as the measuring link, so the preview matches the width
                // check. SaveSettings after the preview keeps any changes the user made there.
                _quickPrintPageSettings.FillSettings(print_link);

                // Records the quick print as a personal-data export before the document is built.
                _viewModel.PersonalDataExportLog("QuickPrint");
				preview.PreviewControl.DocumentSource = print_link;
				print_link.CreateDocument(true);


                preview.ShowInTaskbar = true;
				preview.ShowDialog();

                _quickPrintPageSettings.SaveSettings(print_link);
                return;
			}
			// Yes opens the view manager so columns can be removed; printing is not retried
			// afterwards.
			if (result == RalnoRa.Framework.MessageResult.Yes)
			{
				ViewManagerView nv = new ViewManagerView(_viewModel, _viewModel.ModelType, _viewModel.ModelType.Name + ".EntityList.InitialView", true);
				nv.ShowDialog();
			}
		}

        private void _viewModel_SetGridColumnsName(object sender, EventArgs e)
        {
            SetGridColumnsName();
        }
        /// <summary>
        /// Writes the current grid layout into the applied view and saves the info-panel state. The
        /// search text is cleared and its filter settings moved into view properties first. Sorting
        /// is removed from ungrouped columns, because views keep their sort order separately in
        /// ColumnsSort.
        /// </summary>
        public void SaveSettings()
        {
            EntityList.View.SearchString = null;
            var filter_control = EntityList.View.SearchControl;
            EntityList.View.SearchPanelFindFilter = filter_control.FilterCondition;
            EntityList.View.SearchPanelCriteriaOperatorType = filter_control.CriteriaOperatorType;

			try
			{
				// Grouped columns keep their sort order, since grouping depends on it.
				EntityList.BeginDataUpdate();
				foreach (GridColumn gridColumn in EntityList.Columns)
				{
					if (gridColumn.SortOrder != DevExpress.Data.ColumnSortOrder.None && gridColumn.IsGrouped == false)
					{
						gridColumn.SortOrder = DevExpress.Data.ColumnSortOrder.None;
					}
				}
				EntityList.EndDataUpdate();
			}
			catch { }

			// UI values are read here on the UI thread; the BackgroundWorker below works only with
			// these captured locals and plain fields, never with controls.
			var layoutSettings = SaveGridLayoutToBase64();
			var labelInfoHeight = EntityListParent.RowDefinitions[2].ActualHeight;
			var appliedView = _viewModel.AppliedView;
			var modelTypeName = _viewModel.ModelType.Name;
			// ViewID "0" is the default view, which is stored through DefaultViewConfig rather
			// than through the filter-and-view presenter.
			var defaultView = "0".Equals(appliedView) ? _viewModel.Views.SingleOrDefault(v => v.ViewID.Equals("0")) : null;

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(
			            delegate (object o, DoWorkEventArgs args)
						{
							// With no applied view, no layout is saved; only the info-panel check
							// below still runs.
							if (!String.IsNullOrEmpty(appliedView))
							{
								if (appliedView.Equals("0"))
								{
									var defView = defaultView;
									if (defView != null)
									{
										defView.LayoutSettings = layoutSettings;
										// The default view is serialized as JSON under
										// "<ModelTypeName>.EntityList.DefaultView".
										DefaultViewConfig dvc = new DefaultViewConfig(modelTypeName + ".EntityList.DefaultView");
										dvc.ViewData = JsonConvert.SerializeObject(defView);

										DefaultViewConfigPresenter dvcp = new DefaultViewConfigPresenter();
										dvcp.Save(dvc);
									}
								}
								else
								{
									// For a named view, the stored JSON is read back as a
									// LayoutView, its LayoutSettings replaced, and the result
									// saved again. If the JSON yields null, the record is saved
									// unchanged.
									var presenter = new FilterAndViewSettingsPresenter();
									var view = presenter.Get(appliedView);
									if (view != null)
									{
										RalnoRa.GC.Core.Model.LayoutView layoutView = JsonConvert.DeserializeObject<RalnoRa.GC.Core.Model.LayoutView>(view.FilterAndViewData);
										if (layoutView != null)
										{
											layoutView.LayoutSettings = layoutSettings;
											view.FilterAndViewData = JsonConvert.SerializeObject(layoutView);
										}
										presenter.Save(view, false);
									}
								}
							}

							// Saves only when something changed. When the panel is collapsed, the
							// expanded height in _previousHeightLabel_Info is stored instead of
							// the 29 px row, so the next load can expand to it.
							if (_labelInfoSettings.Visibility != _isLabel_InfoVisible || _labelInfoSettings.Height != labelInfoHeight)
							{
								_labelInfoSettings.Height = _isLabel_InfoVisible ? labelInfoHeight : _previousHeightLabel_Info;
								_labelInfoSettings.Visibility = _isLabel_InfoVisible;

								ConfigProvider cp = new ConfigProvider();
								cp.Save(_labelInfoSettings);
							}
						});

			// Returns at once; Close continues while the save is still running.
			bw.RunWorkerAsync();
        }

        /// <summary>
        /// Applies the saved info-panel state. A stored height of 0 (nothing saved) becomes 150 and
        /// visible, with the XAML row height left as it is. A visible height above 29, say 200,
        /// sets the row to 200. A hidden panel collapses the row to 29 px and shows the up arrow.
        /// Any exception is ignored.
        /// </summary>
        public void LoadSettings()
        {            
            try
            {
                if (_labelInfoSettings != null)
                {
                    _previousHeightLabel_Info = _labelInfoSettings.Height;
                    _isLabel_InfoVisible = _labelInfoSettings.Visibility;
                }

                if (_previousHeightLabel_Info == 0)
                {
                    _previousHeightLabel_Info = 150;
                    _isLabel_InfoVisible = true;
                }
                else if (_isLabel_InfoVisible)
                {
                    if (_previousHeightLabel_Info > 29)
                    {
                        EntityListParent.RowDefinitions[2].Height = new GridLength(_previousHeightLabel_Info);
                    }
                }
                else
                {
                    EntityListParent.RowDefinitions[2].Height = new GridLength(29);
                    Label_Info_Scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    GridSplitter.Visibility = Visibility.Hidden;
                    ImgButtonLabel.Source = _arrow_slide_up;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds a default view from the current layout and saves it per user under
        /// "&lt;ModelTypeName&gt;.EntityList.Views".
        /// </summary>
        private void CreateDefaultView()
        {
            LayoutViewBase lvb = LayoutViewBase.CreateDefaultView(_viewModel, null, SaveGridLayoutToBase64(), _viewModel.ModelType);
            ConfigHelper.Save(_viewModel.ModelType.Name + ".EntityList.Views", lvb, Framework.SecondaryIdMode.User);
        }

        /// <summary>
        /// Restores a stored view onto the loaded grid: its layout, column visibility, filter and
        /// sort order. Nothing happens before the grid is loaded or when the view has no layout. A
        /// LayoutSettings string that is not valid Base64 makes FromBase64String throw.
        /// </summary>
        private void GetLayoutSettings(RalnoRa.GC.Core.Model.LayoutView lv)
        {
            if (EntityList != null && EntityList.IsLoaded)
            {
                if (lv.LayoutSettings != null)
                {
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(lv.LayoutSettings)))
                    {
                        EntityList.RestoreLayoutFromStream(stream);

                        // Sorting from the layout is dropped so that only the view's ColumnsSort
                        // entries decide the order.
                        EntityList.ClearSorting();

                        // The default view "0", and any view without Details for this model type's
                        // full name, falls back to the model's default column visibility.
                        if (lv.ViewID.Equals("0"))
                        {
                            Column.UpdateDefaultVisility(_viewModel.ModelColumns, new List<Column>(_viewModel.ModelType.GetColumns()));
                        }
                        else
                        {
                            if (lv.Details.ContainsKey(_viewModel.ModelType.FullName))
                            {
                                Column.UpdateVisility(_viewModel.ModelColumns, lv.Details[_viewModel.ModelType.FullName].VisibleColumns);
                            }
                            else
                            {
                                Column.UpdateDefaultVisility(_viewModel.ModelColumns, new List<Column>(_viewModel.ModelType.GetColumns()));
                            }
                        }
                        _viewModel.GridFilter = lv.AppliedFilter;

                        // Sorts are applied in the dictionary's order, matched by FieldName;
                        // entries with no matching column are ignored.
                        foreach (KeyValuePair<string, DevExpress.Data.ColumnSortOrder> item in lv.ColumnsSort)
                        {
                            foreach (GridColumn sortColumn in EntityList.Columns)
                            {
                                if (item.Key == sortColumn.FieldName)
                                {
                                    EntityList.SortBy(sortColumn, item.Value);
                                    break;
                                }
                            }
                        }
                    }

                    EntityList.ShowLoadingPanel = false;
                }
            }
        }

        /// <summary>
        /// Returns copies of the rows the user can see, in screen order, including rows inside
        /// collapsed groups. When GDPR is active and the module is licensed, a personal-data row is
        /// kept if it has a sensitive-data exception. Otherwise, if questions are selected, it is
        /// kept only when one of its consent responses matches a selected question.
        /// </summary>
        private IList GetVisibleData(ConsentmentQuestionsEventArgs questions = null) 
        {
            var dataRowHandles = GetDataRowHandles();

            var list = _viewModel.GetNewListInstance();

            var consentResponseProvider = new GDPREntityConsentmentResponseProvider();

            foreach (var dataRowHandle in dataRowHandles)
            {
                var row = EntityList.GetRow(dataRowHandle);
                bool add = true;
                if (row is IPersonalDataHolder personalDataHolder && GlobalVars.GDPR.Active && SolroMex.IsModuleActive(LicenseModules.GDPR_MODULE))
                {
                    if(SensitiveDataManager.HasAnyException(row, true))
                    {
                        add = true;
                    }
                    else
                        if (questions != null && questions.SelectedQuestions != null)
                    {
                        var entityConsentmentResponse = personalDataHolder as IPersonalDataHolder;
                        // Responses are fetched from the database only for entities whose consent
                        // status is Changed and that have none loaded.
                        if (entityConsentmentResponse.EntityConsentmentStatus == EntityConsentmentState.Changed)
                        {
                            if (entityConsentmentResponse.Responses == null || entityConsentmentResponse.Responses.Count == 0)
                            {
                                entityConsentmentResponse.Responses = consentResponseProvider.GetByEntity(entityConsentmentResponse.EntityId);
                            }
                        }
                        List<GDPREntityConsentmentResponse> residResponses = entityConsentmentResponse.Responses;
                        add = false;
                        if (residResponses != null && residResponses.Count > 0)
                        {
                            // Each selected question maps a batch ID to a value. The row matches
                            // when the values Bitwise.GetValues yields from that value share any
                            // member with those yielded from the stored answers for the same
                            // batch.
                            foreach (var item in questions.SelectedQuestions)
                            {
                                if (residResponses.Any(x => x.BatchId == item.Key))
                                {
                                    bool isInBit = false;
                                    int indexOfSelectedQuestionInDb = item.Value;

                                    var aswer = residResponses.Find(x => x.BatchId == item.Key).Answers;

                                    var chosenAnswer = Bitwise.GetValues(aswer);
                                    HashSet<int> helper = new HashSet<int>(chosenAnswer);
                                    foreach (var value in Bitwise.GetValues(indexOfSelectedQuestionInDb))
                                    {
                                        if (helper.Contains(value))
                                        {
                                            isInBit = true;
                                            break;
                                        }
                                    }
                                    if (isInBit)
                                    {
                                        add = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                
                if (add)
                {
                    // A copy is added, from Clone or from a JSON round trip to the model type, so
                    // later changes such as clearing sensitive data never reach the grid's own
                    // rows.
                    if (row is ICloneable cloneable)
                    {
                        list.Add(cloneable.Clone());
                    }
                    else
                        list.Add(JsonConvert.DeserializeObject(JsonConvert.SerializeObject(row), _viewModel.ModelType));
                }
            }

            return list;
        }

        /// <summary>
        /// Walks rows by visible index. Expanded group rows are skipped because their children
        /// follow as visible rows; collapsed groups are opened recursively. For example, collapsed
        /// A (3 rows) followed by expanded B (b1, b2) gives visible rows A, B, b1, b2 and 5
        /// handles.
        /// </summary>
        private List<int> GetDataRowHandles()
        {
            var ret = new List<int>();

            for (int i = 0; i < EntityList.VisibleRowCount; i++)
            {
                var rowHandle = EntityList.GetRowHandleByVisibleIndex(i);
                if (EntityList.IsGroupRowHandle(rowHandle))
                {
                    if (!EntityList.IsGroupRowExpanded(rowHandle))
                    {
                        ret.AddRange(GetDataRowHandlesInGroup(rowHandle));
                    }
                }
                else
                {
                    ret.Add(rowHandle);
                }
            }

            return ret;
        }

        /// <summary>
        /// Collects every data row under a group, going into nested groups whether or not they are
        /// expanded.
        /// </summary>
        private List<int> GetDataRowHandlesInGroup(int groupRowHandle)
        {
            var ret = new List<int>();

            for (int i = 0; i < EntityList.GetChildRowCount(groupRowHandle); i++)
            {
                var rowHandle = EntityList.GetChildRowHandle(groupRowHandle, i);
                if (EntityList.IsGroupRowHandle(rowHandle))
                {
                    ret.AddRange(GetDataRowHandlesInGroup(rowHandle));
                }
                else
                {
                    ret.Add(rowHandle);
                }
            }

            return ret;
        }

        /// <summary>
        /// The progress dialog runs the action on its STA thread, and the action marshals back with
        /// Dispatcher.Invoke, because the grid and the new controls must be used on the UI thread.
        /// </summary>
        private void Export(string exportType, string path, ConsentmentQuestionsEventArgs questions)
        {
			ProgressDialog.ExecuteSTA(Window.GetWindow(this), RalnoRa.Utils.Localization.Language.Translate(36054) + exportType, new Action(() =>
			{
                Dispatcher.Invoke(() =>
                {
                    ExportFromNewGrid(exportType, path, questions);
                });
			}));
		}

		/// <summary>
		/// Exports the visible columns and rows through a detached grid that uses this control's
		/// print styles. With no rows, an error message is shown and no file is written. An unknown
		/// exportType writes nothing, and any exception is only logged, so the user sees no error.
		/// </summary>
		private void ExportFromNewGrid(string exportType, string path

, ConsentmentQuestionsEventArgs questions)
		{
			try
			{
				ObservableCollection<Column> list = _viewModel.ModelType.GetOriginalColumns();
				Dictionary<string, GridColumn> grid = EntityList.Columns.ToDictionary(x => x.FieldName, y => y);

				List<Column> export = new List<Column>();

				foreach (Column c in list)
				{
					if (grid.ContainsKey(c.FieldName))
					{
						if (grid[c.FieldName].Visible)
						{
							c.Visible = true;
							c.VisibleIndex = grid[c.FieldName].VisibleIndex;
							export.Add(c);
						}
					}
				}

				IList gData = GetVisibleData(questions);

				if (gData == null || gData.Count == 0)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(41321), RalnoRa.Utils.Localization.Language.Translate(41327));
					return;
				}

				SensitiveDataManager.ClearSensitiveDataToExport(_viewModel.ModelType, gData);

                var view = new TableView();
                view.PrintColumnHeaderStyle = (Style)FindResource("HeaderStyle");
                view.PrintGroupRowStyle = (Style)FindResource("GroupRowStyle");
                view.PrintGroupFooterStyle = (Style)FindResource("GroupFooterStyle");
                view.PrintCellStyle = (Style)FindResource("CellStyle");
                view.PrintTotalSummaryStyle = (Style)FindResource("TotalSummaryStyle");
                view.PrintFixedTotalSummaryStyle = (Style)FindResource("FixedTotalSummaryStyle");

                GridControl grd = new GridControl();
                grd.ColumnGeneratorStyle = new ColumnGeneratorConverter().Convert(_viewModel.ColumnGenerator, null, null, null) as Style;
                grd.ColumnsSource = export;
                grd.ItemsSource = gData;
                grd.View = view;

				switch (exportType)
				{
					// A PDF is signed with Sign when the configuration asks for signed listings,
					// and with SignInternal when there is no configuration. When a configuration
					// exists with SignListings off, the PDF stays unsigned.
					case "PDF":
						view.ExportToPdf(path);
						var presenter = new PDFSigningManager();
						var signConfig = presenter.GetPDFSignatureConfig();
						if (signConfig != null && signConfig.SignListings)
						{
							presenter.Sign(path);
						}
						else
						{
							if (signConfig == null)
							{
								presenter.SignInternal(path);
							}
						}
						break;
					case "XLS":
                        view.ExportToXls(path, new XlsExportOptionsEx(TextExportMode.Value)
                        {
                            ExportType = DevExpress.Export.ExportType.WYSIWYG,
                            GroupState = DevExpress.Export.GroupState.Default
                        });
						break;
					case "XLSX":
                        view.ExportToXlsx(path, new XlsxExportOptionsEx(TextExportMode.Value)
                        {
                            ExportType = DevExpress.Export.ExportType.WYSIWYG,
                            GroupState = DevExpress.Export.GroupState.Default
                        });
						break;
					case "CSV":
						view.ExportToCsv(path, new CsvExportOptions { TextExportMode = TextExportMode.Value });
						break;

					case "HTML":
						view.ExportToHtml(path);
						break;
					// This type skips the grid and hands the path and rows to the view model's
					// IGContacts implementation.
					case "GContacts.CSV":
						(_viewModel.BaseViewModel as IGContacts).Export(path, gData);
                        break;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return;
			}
		}

		/// <summary>
		/// The quick-filter dialog works on the grid directly, applying its filter to the screen.
		/// </summary>
		private void QuickFilterRequest(object sender, EventArgs e)
		{
			FastFilterView ffv = new FastFilterView(EntityList, _viewModel.ModelType);
			ffv.ShowDialog();
		}

		/// <summary>
		/// Refreshes the grid from the view model's list, switching to the UI thread with a
		/// synchronous Background-priority Invoke when needed. A null ItemsSource means the grid
		/// was never bound, so nothing happens. Matching hash codes mean the same list is still
		/// bound and only needs RefreshData; otherwise the new list is bound.
		/// </summary>
		private void RefreshDataGrid(object sender, EventArgs e)
		{
			if (Dispatcher.CheckAccess())
			{
				if (EntityList.ItemsSource == null)
				{
					return;
				}
                EntityList.BeginDataUpdate();
                if (EntityList.ItemsSource.GetHashCode() == _viewModel.EntityList.GetHashCode())
                {
                    EntityList.RefreshData();
                }
                else
                {
                    EntityList.ItemsSource = _viewModel.EntityList;
                }
                EntityList.EndDataUpdate();
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    if (EntityList.ItemsSource == null)
                    {
                        return;
                    }
                    EntityList.BeginDataUpdate();
                    if (EntityList.ItemsSource.GetHashCode() == _viewModel.EntityList.GetHashCode())
                    {
                        EntityList.RefreshData();
                    }
                    else
                    {
                        EntityList.ItemsSource = _viewModel.EntityList;
                    }
                    EntityList.EndDataUpdate();
                }));
            }
		}

		private void TotalSummaryConfigRequest(object sender, EventArgs e)
		{
			// The editor changes the grid's total summaries directly.
			var editor = new CustomControls.TotalSummaryEditor(EntityList);
			editor.ShowDialog();
		}

		private void SortColumnsRequest(object sender, EventArgs e)
		{
			// The sort dialog gets the default-view key and the applied view, which is null when
			// no view matches AppliedView.
			string defaultViewId = _viewModel.ModelType.Name + ".EntityList.DefaultView";
			var actualView = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));
			var view = new SortColumnsView(EntityList, defaultViewId, actualView);
			view.ShowDialog();
		}

		/// <summary>
		/// Dynamic fields are reloaded with null after the dialog closes, then the grid is
		/// refreshed so new columns show their data.
		/// </summary>
		private void DynamicGridFieldsView_Closed(object sender, EventArgs e)
		{
			_viewModel.UpdateDynamicFields(null);
			RefreshDataGrid(this, EventArgs.Empty);
		}
		/// <summary>
		/// Toggles the info row with a 0.5 s height animation. For example, a visible panel at 180
		/// px stores 180, animates to 29, hides the splitter and shows the up arrow. A hidden panel
		/// animates from 29 back to the stored height and shows the splitter.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			bool visibility = _isLabel_InfoVisible;
			_isLabel_InfoVisible = !_isLabel_InfoVisible;
			Storyboard storyBoard = new Storyboard();

			GridLength gl = new GridLength(
				visibility ? 29 : _previousHeightLabel_Info,
				GridUnitType.Pixel);

			DevExpress.Xpf.Docking.GridLengthAnimation animation = new DevExpress.Xpf.Docking.GridLengthAnimation
			{
				Duration = new Duration(TimeSpan.FromSeconds(0.5)),
				From = new GridLength(EntityListParent.RowDefinitions[2].ActualHeight),
				To = gl,
				DecelerationRatio = 0.9
			};
			if (visibility)
			{
				Label_Info_Scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
				GridSplitter.Visibility = Visibility.Hidden;
				_previousHeightLabel_Info = EntityListParent.RowDefinitions[2].ActualHeight;
			}
			else
			{
				GridSplitter.Visibility = Visibility.Visible;
			}

			Storyboard.SetTarget(animation, EntityListParent.RowDefinitions[2]);
			Storyboard.SetTargetProperty(animation, new PropertyPath(RowDefinition.HeightProperty));
			storyBoard.Children.Add(animation);
			// The animation is removed when it ends and the final height set as a local value; an
			// active animation would otherwise keep holding the row's Height, and the splitter
			// could not resize it.
			storyBoard.Completed += (a, b) =>
			{
				EntityListParent.RowDefinitions[2].BeginAnimation(RowDefinition.HeightProperty, null);
				EntityListParent.RowDefinitions[2].Height = gl;
				if (visibility)
				{
					ImgButtonLabel.Source = _arrow_slide_up;
				}
				else
				{
					ImgButtonLabel.Source = _arrow_slide_down;
					Label_Info_Scroll.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
				}
			};
			storyBoard.Begin();
		}
		/// <summary>
		/// Enter opens the selected entity for editing, unless keyboard focus is in the search box,
		/// where KeyDown sends focus back to the grid instead.
		/// </summary>
		private void EntityList_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (_entityListSearchBox == null || _entityListSearchBox.IsKeyboardFocusWithin == false)
			{
				if (e.Key == Key.Enter)
				{
					if (_viewModel.SelectedEntity != null)
					{
						_viewModel.EditEntity.Execute(null);
					}
				}
			}
		}

		/// <summary>
		/// A letter or digit typed in the grid, with no Alt or Ctrl held, moves focus to the search
		/// box so typing starts a search. Enter in the search box returns focus to the grid.
		/// </summary>
		private void EntityList_KeyDown(object sender, KeyEventArgs e)
		{
			if (_entityListSearchBox != null)
			{
				if (_entityListSearchBox.IsKeyboardFocusWithin)
				{
					if (e.Key == Key.Enter)
					{
						EntityList.Focus();
					}
				}
				else
				{
					// Modifier keys and F1 to F12 are left out first, so shortcuts typed in the
					// grid never jump to the search box.
					if (e.Key != Key.LeftAlt &&
						e.Key != Key.RightAlt &&
						e.Key != Key.LeftCtrl &&
						e.Key != Key.RightCtrl &&
						e.Key != Key.LeftShift &&
						e.Key != Key.RightShift &&
						e.Key != Key.F1 &&
						e.Key != Key.F2 &&
						e.Key != Key.F3 &&
						e.Key != Key.F4 &&
						e.Key != Key.F5 &&
						e.Key != Key.F6 &&
						e.Key != Key.F7 &&
						e.Key != Key.F8 &&
						e.Key != Key.F9 &&
						e.Key != Key.F10 &&
						e.Key != Key.F11 &&
						e.Key != Key.F12)
					{
						// Only a letter or digit key moves focus; navigation keys such as arrows,
						// Enter or Tab stay with the grid.
						if (((e.Key >= Key.A && e.Key <= Key.Z) || (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)) &&
						    !Keyboard.IsKeyDown(Key.LeftAlt) &&
                            !Keyboard.IsKeyDown(Key.RightAlt) &&
                            !Keyboard.IsKeyDown(Key.LeftCtrl) &&
                            !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
							Keyboard.Focus(_entityListSearchBox);
						}
					}
				}
			}
		}

		/// <summary>
		/// After grouping, all groups are expanded and row handle 0 is focused, so the first row is
		/// the current one.
		/// </summary>
		private void EntityList_EndGrouping(object sender, RoutedEventArgs e)
		{
			EntityList.ExpandAllGroups();
			tableView.FocusedRowHandle = 0;
		}

		 private void EntityList_EndSorting(object sender, RoutedEventArgs e)
		{
			tableView.FocusedRowHandle = 0;
		}

		/// <summary>
		/// Only the FieldName of the current column is passed on to the view model, as a new
		/// Column.
		/// </summary>
		private void EntityList_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
		{
			if (EntityList.CurrentColumn != null)
			{
				ViewModel.SelectedColumn = new Framework.Column
				{
					FieldName = EntityList.CurrentColumn.FieldName
				};
			}
		}


		/// <summary>
		/// For birth-date columns, adds a birthday choice right after the "(Non blanks)" entry in
		/// the filter popup; if that entry is missing, FindIndex returns -1 and the item goes
		/// first. The list is copied and reassigned so the combo box receives a new ItemsSource.
		/// </summary>
		private void tableView_ShowFilterPopup(object sender, FilterPopupEventArgs e)
		{
			if (e.Column.FieldName == "DateOfBirth" || e.Column.FieldName == "BirthDate")
			{
				var list = new List<object>((List<object>)e.ComboBoxEdit.ItemsSource);


				int indexOfFirstNonBlanks = list.FindIndex(x => x.GetType() == typeof(CustomComboBoxItem)
																&& ((CustomComboBoxItem)x).DisplayValue.ToString() == "(Non blanks)");

				list.Insert(indexOfFirstNonBlanks + 1, new CustomComboBoxItem
				{
					DisplayValue = RalnoRa.Utils.Localization.Language.Translate(36055),//szulinap
					EditValue = DevExpress.Data.Filtering.CriteriaOperator.Parse($"IsBirthday([{e.Column.FieldName}])")
				});
				e.ComboBoxEdit.ItemsSource = list;
			}
		}

        /// <summary>
        /// Exports the on-screen table view as XLS into a memory stream inside a waiting dialog;
        /// the stream is rewound so the caller reads from its start.
        /// </summary>
        private Stream GetXLSStream()
        {
            Stream res = new MemoryStream();

            RalnoRa.GC.Utils.WaitingDialog.WaitingDialog.ShowWaitingDialog(RalnoRa.Utils.Localization.Language.Translate(39004), new Action(() =>
            {
                var options = new XlsExportOptionsEx();
                options.RawDataMode = false;
                options.SheetName = _viewModel.Title;
                options.ShowGridLines = false;
                options.TextExportMode = TextExportMode.Value;
                options.ExportType = DevExpress.Export.ExportType.WYSIWYG;
                (EntityList.View as TableView)
                    .ExportToXls(res, options);
                res.Seek(0, SeekOrigin.Begin);
            }));

            return res;
        }
	}

    public partial class EntityListView : IView<EntityListViewModel>
    {
        public string ViewId => _viewModel.ViewId;

        /// <summary>
        /// The host shows this ribbon while the listing is active.
        /// </summary>
        public object Ribbon => MainRibbon;

        public WindowTypes Type => WindowTypes.Listing;

        #region IView Members

        ViewModelBase IView.ViewModel => _viewModel;

        public EntityListViewModel ViewModel => _viewModel;

        /// <summary>
        /// For view types cached with ClearSortingGroupingFilteringOnLoad, the grid resets its
        /// state when it next loads, horizontal scrolling returns to 0, and focus goes to the grid
        /// at Loaded priority, after layout. The info template is reapplied on every Show.
        /// </summary>
        public void Show()
        {
            if (ViewHelper.AllowsCache(_viewModel.BaseViewModel.GetType(), ViewCacheOptions.ClearSortingGroupingFilteringOnLoad))
            {
                EntityList.Loaded += EntityList_Loaded;
				try
				{
					var scrl = EntityList.View.ScrollContentPresenter as ScrollContentPresenter;
					if (scrl != null)
					{
						ScrollViewer scrolled = (ScrollViewer)scrl.TemplatedParent;
						if (scrolled.HorizontalOffset != 0)
						{
							scrolled.ScrollToHorizontalOffset(0);
						}
					}
				}
				catch (Exception ex)
				{
				}
				Dispatcher.BeginInvoke(new Action(() =>
				{
					EntityList.View.Focus();
				}), System.Windows.Threading.DispatcherPriority.Loaded);
            }
            Visibility = Visibility.Visible;
            Focus();
            LoadInfoTemplates();
        }

        /// <summary>
        /// Same as Show, but selects the given entity and does not reload the info template.
        /// </summary>
        public void Show(object Entity)
        {
            if (ViewHelper.AllowsCache(_viewModel.BaseViewModel.GetType(), ViewCacheOptions.ClearSortingGroupingFilteringOnLoad))
            {
                EntityList.Loaded += EntityList_Loaded;
				try
				{
					ScrollViewer scrolled =
						(ScrollViewer)((ScrollContentPresenter) EntityList.View.ScrollContentPresenter).
						TemplatedParent;
					if (scrolled.HorizontalOffset != 0)
					{
						scrolled.ScrollToHorizontalOffset(0);
					}
				}
				catch (Exception ex)
				{
				}
				Dispatcher.BeginInvoke(new Action(() =>
				{
					EntityList.View.Focus();
				}), System.Windows.Threading.DispatcherPriority.Loaded);
			}
			_viewModel.SelectedEntity = Entity;
            Visibility = Visibility.Visible;
            Focus();
        }
		/// <summary>
		/// Runs once per cached Show, then unhooks itself. It tells the view model the view came
		/// from the cache and moves to the first column and row; a grid with no columns makes
		/// Columns[0] throw.
		/// </summary>
		private void EntityList_Loaded(object sender, RoutedEventArgs e)
		{
			_viewModel.ViewRestoredFromCache();
			EntityList.CurrentColumn = EntityList.Columns[0];
			EntityList.View.MoveFirstRow();

			EntityList.Loaded -= EntityList_Loaded;
		}

		/// <summary>
		/// Settings are always saved, in the background. Only view types that are not cached are
		/// torn down: handlers detached, the hosting DocumentPanel marked closed, bindings cleared
		/// and references dropped. Errors in the teardown are ignored, and the closed notifications
		/// are still sent afterwards. A cached view stays alive for reuse.
		/// </summary>
		public void Close()
		{
			SaveSettings();
			if (!ViewHelper.AllowsCache(_viewModel.BaseViewModel.GetType(), ViewCacheOptions.ClearSortingGroupingFilteringOnLoad))
			{
				SubscriberManager.Detach(_viewModel);
				try
				{
					_viewModel.RefreshData -= RefreshDataGrid;
					_viewModel.MenuChanged -= viewModel_MenuChanged;
					_viewModel.NewPrintLayoutRequest -= viewModel_NewPrintLayoutRequest;
					_viewModel.ManageFiltersRequest -= viewModel_ManageFiltersRequest;
					_viewModel.SaveActualFilterRequest -= viewModel_SaveActualFilterRequest;
					_viewModel.ExportRequest -= viewModel_ExportRequest;
					_viewModel.GetVisibleDataRequest -= viewModel_GetVisibleData;
					_viewModel.ManageViewsRequest -= viewModel_ManageViewsRequest;
                    _viewModel.SaveActualViewRequest -= viewModel_SaveActualViewRequest;
                    _viewModel.UpdateViewRequest -= viewModel_UpdateViewRequest;

                    _viewModel.QuickFilterRequest -= QuickFilterRequest;
                    _viewModel.TotalSummaryConfigRequest -= TotalSummaryConfigRequest;
                    _viewModel.SetGridSettings -= _viewModel_SetGridSettings;
                    _viewModel.SortColumnsRequest -= SortColumnsRequest;
                    _viewModel.GetOriginalGridSettings -= _viewModel_GetOriginalGridSettings;
                    _viewModel.ShowDynamicGridFieldsRequest -= _viewModel_ShowDynamicGridFieldsRequest;
                    _viewModel.GetLayoutSettings -= _viewModel_GetLayoutSettings;
                    _viewModel.QuickPrintRequest -= _viewModel_QuickPrintRequest;
                    _viewModel.SetGridColumnsName -= _viewModel_SetGridColumnsName;
                    _viewModel.GetXLS -= GetXLSStream;
                    _viewModel.ClearSearchString -= _viewModel_ClearSearchString;
				    _viewModel.ShowBulkGeoLocalize -= ShowBulkGeoLocalize;
					if (_viewModel.BasePresenter is ISwiftImport)
                    {
                        EntityList.PastingFromClipboard -= EntityList_PastingFromClipboard;
                        
                    }
					
					if (this.Parent is ContentPresenter)
					{
						var controlForm = (ContentPresenter)this.Parent;
						if (controlForm.Parent is DevExpress.Xpf.Docking.DocumentPanel)
						{
							((DevExpress.Xpf.Docking.DocumentPanel)controlForm.Parent).Closed = true;
						}
					}

					BindingOperations.ClearAllBindings(this);
					BindingOperations.ClearAllBindings(MainRibbon);
					BindingOperations.ClearAllBindings(LabelInfoContent);
                    BindingOperations.ClearAllBindings(EntityList);
                    BindingOperations.ClearAllBindings(AppliedViewDescription);
                    _viewModel.CloseView();
					DataContext = null;
                    _originalGridSettings = null;
					_arrow_slide_up = null;
					_arrow_slide_down = null;
					_infoDataTemplates = null;
				}
				catch (Exception ex)
				{
				}
				_viewModel.OnViewClosed();
				OnViewClosed();
			}
		}

		/// <summary>
		/// After the event is raised, the handlers and view-model references are cleared, so
		/// members that read _viewModel, such as ViewId, can no longer be used.
		/// </summary>
		private void OnViewClosed()
		{
			if (ViewClosed != null)
			{
				ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
				ViewClosed(this, e);
				ViewClosed = null;
                _viewModel.BaseViewModel = null;
				_viewModel = null;
			}
		}

		void IDisposable.Dispose()
		{
			_viewModel = null;
		}

        #endregion

        #region Bulk geo tagging

        /// <summary>
        /// Each of these handlers creates a presenter for one kind of record and passes it to the
        /// shared bulk geo-localization dialog.
        /// </summary>
        private void ViewModel_ShowUserBulkGeoLocalize(object sender, EventArgs e)
        {
            IGeoLocalize pres = new UserPresenter();
            ShowBulkGeoLocalize(pres);

        }

        private void ViewModel_ShowEntityContactsBulkGeoLocalize(object sender, EventArgs e)
        {

            IGeoLocalize pres = new EntityContactsPresenter("", true);
            ShowBulkGeoLocalize(pres);

        }

		private void ViewModel_ShowLoadUnloadAddressBulkGeoLocalize(object sender, EventArgs e)
		{

			IGeoLocalize pres = new LoadUnloadAddressPresenter();
			ShowBulkGeoLocalize(pres);

		}

		private void ViewModel_ShowEntityAddressBulkGeoLocalize(object sender, EventArgs e)
        {

            IGeoLocalize pres = new EntityAddressPresenter("", true);
            ShowBulkGeoLocalize(pres);

        }

        /// <summary>
        /// Entry point from the view model's ShowBulkGeoLocalize event, which supplies the
        /// presenter.
        /// </summary>
        private void ShowBulkGeoLocalize(object sender, GeoLocalizeEventArgs e)
        {
            ShowBulkGeoLocalize(e.Presenter);
        }

        /// <summary>
        /// If any record already has both latitude and longitude, the user chooses between two
        /// options; dismissing the choice cancels, and picking opt limits the run to records
        /// missing coordinates. Otherwise a Yes/No question, with No as the default, confirms the
        /// run. The grid is refreshed after the dialog closes, however it ended.
        /// </summary>
        private void ShowBulkGeoLocalize(IGeoLocalize pres)
        {
            GenericDialogView window = null;

            var oldPresenter = pres;
            bool onlyMissing = false;
            if (oldPresenter.AllEntities.Any(x => !string.IsNullOrEmpty(x.Latitude) && !string.IsNullOrEmpty(x.Longitude)))
            {
                MessageOption opt = new MessageOption(RalnoRa.Utils.Localization.Language.Translate(41328))
                {
                    Description = RalnoRa.Utils.Localization.Language.Translate(41329)
                };
                MessageOption fiveH = new MessageOption(RalnoRa.Utils.Localization.Language.Translate(41330))
                {
                    Description = RalnoRa.Utils.Localization.Language.Translate(41331)
                };

                List<MessageOption> opts = new List<MessageOption>();
                opts.Add(opt);
                opts.Add(fiveH);

                var reply = MessageDispatcher.ShowOptionsMessage(true, String.Empty, RalnoRa.Utils.Localization.Language.Translate(41332), RalnoRa.Utils.Localization.Language.Translate(41333), opts, fiveH);
                if (reply == null) return;

                onlyMissing = reply == opt;
            }
            else if (MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(39460), RalnoRa.Utils.Localization.Language.Translate(39459), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.No)
            {
                return;
            }

            var content = new BulkGeoLocalize(oldPresenter, onlyMissing);

            // window is declared before the lambdas so they can close it; Cancel also stops the
            // running geo-localization through content.Cancel.
            window = new CustomControls.GenericDialogView(content, "", (a) => { window.Close(); }, (a) => { content.Cancel(); window.Close(); });
            content.SetParent(window);

            window.ResizeMode = ResizeMode.NoResize;
            window.ShowDialog();
            RefreshDataGrid(null, null);
        }


        #endregion

    }
  
}
