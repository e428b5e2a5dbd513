using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The main window's view model: the ribbon (CreateMainMenu) and the requests the back
    /// office's view models make of the main window, which the program (022) answers by
    /// subscribing: dialogs (files, folders, print options, e-mail addresses), panels and ribbon
    /// groups of the views. A handler that is not there leaves a request unanswered (not Handled).
    /// </summary>
    public partial class MainWindowViewModel
    {
        public delegate void ClosureSlipRequestEventArgs(TipoFecho closureType);

        public delegate FileChooserDialogResult FileChooserDialogWithResultHandler(object sender, FileChooserEventArgs e);

        public delegate FolderBrowserDialogResult FolderBrowserDialogHandler(object sender, FolderBrowserEventArgs e);

        #region Requests to the main window

        /// <summary>
        /// The open covenants agreement debit overview (set by its view while shown), refreshed
        /// when a document changes an agreement.
        /// </summary>
        public static IRefreshableViewModel CovenantsAgreementDebitVM { get; set; }

        public static event EventHandler<MenuChangedEventArgs> MenuChanged;
        public static event EventHandler<PrintLayoutOptsRequestEventArgs> PrintLayoutOptsRequest;
        public static event EventHandler<RequestMailSelectionEventArgs> RequestMailSelection;
        public static event EventHandler<FileChooserEventArgs> ShowFileChooserDialogRequest;
        public static event FileChooserDialogWithResultHandler ShowFileChooserDialogWithResultRequest;
        public static event FolderBrowserDialogHandler ShowFolderBrowserDialogRequest;
        public static event EventHandler<PanelConfigEventArgs> ShowPanelConfigRequest;
        public static event EventHandler<ExtraFieldsConfigEventArgs> ShowExtraFieldsConfigRequest;
        public static event EventHandler<ExtraFieldsConfigEventArgs> ShowExtraReportsConfigRequest;
        public static event EventHandler<ExtraFieldsPanelEventArgs> CreateSingleExtraTablePanelsRequest;
        public static event EventHandler<ExtraFieldsPanelEventArgs> CreateMultipleExtraTablePanelsRequest;
        public static event EventHandler<SwiftImportRequestEventArgs> ShowSwiftImportRequest;
        public static event EventHandler<ItemBatchInfoEventArgs> RequestItemBatchInfoEvent;
        public static event EventHandler<ItemSerialNumberInfoEventArgs> RequestItemSerialNumberInfoEvent;
        public static event EventHandler<ItemCompositeInfoEventArgs> RequestItemCompositeInfoEvent;
        public static event EventHandler<RequestAttributeSearchEventArgs> RequestAttributeSearchEvent;
        public static event EventHandler<RequestItemIssueInfoEventArgs> RequestItemIssueInfoEvent;
        public static event EventHandler<ItemContractDetailsSelectionEventArgs> RequestItemContractDetailsSelectionEvent;
        public static event EventHandler<TextInfoRequestEventArgs> TextInfoRequest;
        public static event EventHandler<CheckEntityEditionArgs> CheckItemEdition;
        public static event EventHandler<InterventionEditEventArgs> InterventionEditDialog;
        public static event EventHandler<Model.GenericCrudEventArgs> ShowGenericCrudViewModel;

        public static EventHandler SetViewContainerPanelsRequest;
        public static EventHandler UpdateLockViewPanelsInLoadedViewsRequest;
        public static EventHandler ShowDocumentsOrderConfigRequest;
        public static EventHandler ShowDocumentsOrderConfig;
        public static EventHandler ShowConfigDocStatusView;
        public static EventHandler ShowItemPriceChangesSetupView;
        public static EventHandler ShowItemAttributesBarcodesConfigRequest;
        public static EventHandler ShowPointsConfigDiscountViewRequest;
        public static EventHandler ShowSeriesCommunicationWizzardRequest;
        public static EventHandler<SeriesCommunicationEventArgs> ShowNewSeriesCommunicationRequest;
        public static EventHandler ShowPdfSigningManagerViewRequest;
        public static EventHandler ShowPosWindow;
        public static EventHandler CloseViewsRequest;
        public static EventHandler<UpdateEntityViewMenuEventArgs> UpdateEntityViewMenu;
        public static EventHandler<ExtraFieldsPanelEventArgs> ClearDeletedExtraTablePanelsRequest;
        public static EventHandler<ExtraFieldsPanelEventArgs> ClearSingleExtraTablePanelsRequest;
        public static EventHandler<ExtraFieldsPanelEventArgs> ClearMultipleExtraTablePanelsRequest;
        public static Func<string, IView> GetIView;
        public static Func<int?, bool, bool> OpenCashierRequest;
        public static Func<bool> CloseCashierRequest;

        /// <summary>A ribbon group of a view (or of the main window) changed: the window shows it again.</summary>
        /// <summary>The program's scheduled tasks (price updates, tax changes...), started with the main window.</summary>
        public static RalnoRa.Utils.AppTaskManager AppTaskManager { get; set; } = new RalnoRa.Utils.AppTaskManager();

        /// <summary>The main window's ribbon, for the plug-ins and widgets that add to it or show it; set by the program.</summary>
        public static Func<MenuGroups> GetMainMenuDelegate;

        /// <summary>
        /// Whether the licence's program line allows the business area: the vehicle areas take the Vehicles line.
        /// </summary>
        public static bool IsXDProgramLineValid(BusinessArea area)
        {
            return area == BusinessArea.Standard || SolroMex.XDProgramLine == RalnoRa.License.XDProgLine.Vehicles;
        }

        /// <summary>
        /// Opens the report of the command (Parameter1: its type; ExtraData: the kind of documents
        /// or a factory of the report) bound to the screen that asked: the screen's property
        /// (the item, the customer...) is the report's binding object and follows the screen.
        /// </summary>
        public static ReportViewModel ShowReportLinkToView(CommandParameter param, ViewModelBase source, string sourceProperty)
        {
            if (param == null || param.Parameter1 == null)
                return null;
            ReportViewModel report;
            if (param.ExtraData is Func<RalnoRa.GC.Reports.Model.ReportBase> factory)
                report = new ReportViewModel(factory());
            else if (param.ExtraData is EDocumentType documentType)
                report = new ReportViewModel(param.Parameter1, documentType);
            else
                report = new ReportViewModel(param.Parameter1);
            if (source != null && !string.IsNullOrEmpty(sourceProperty))
            {
                var property = source.GetType().GetProperty(sourceProperty);
                if (property != null)
                    report.BindingObject = property.GetValue(source);
                source.LinkTo(report, sourceProperty, "BindingObject", false);
            }
            ViewFactory factoryOfViews = Services.ViewFactoryService.GetService<ReportViewModel>();
            factoryOfViews?.CreateOrAppendView(report)?.Show();
            return report;
        }

        public static void OnMenuChanged(object sender, string groupName, MenuGroup changedMenu = null, string viewId = null)
        {
            MenuChanged?.Invoke(sender, new MenuChangedEventArgs(groupName, changedMenu, viewId));
        }

        /// <summary>Asks which of the entity's e-mail addresses to send to (those checked to begin with when asked).</summary>
        public static RequestMailSelectionEventArgs OnRequestMailSelection(object sender, IPersonalDataHolder entity = null, bool isChecked = false)
        {
            var args = new RequestMailSelectionEventArgs(entity) { IsChecked = isChecked };
            RequestMailSelection?.Invoke(sender, args);
            return args;
        }

        public static void ShowFileChooserDialog(object sender, FileChooserEventArgs args)
        {
            ShowFileChooserDialogRequest?.Invoke(sender, args);
        }

        public static FileChooserDialogResult ShowFileChooserDialogWithResult(object sender, FileChooserEventArgs args)
        {
            return ShowFileChooserDialogWithResultRequest?.Invoke(sender, args) ?? new FileChooserDialogResult();
        }

        public static FolderBrowserDialogResult ShowFolderBrowserDialog(object sender, FolderBrowserEventArgs args)
        {
            return ShowFolderBrowserDialogRequest?.Invoke(sender, args) ?? new FolderBrowserDialogResult();
        }

        /// <summary>Opens the panels configuration of the view named by viewId.</summary>
        public static void ShowPanelConfiguration(object sender, object viewId)
        {
            ShowPanelConfigRequest?.Invoke(sender, new PanelConfigEventArgs { ViewId = viewId as string, DataContext = sender });
        }

        /// <summary>Opens the extra fields configuration of a view model's extra fields.</summary>
        public static void ShowExtraFieldsConfiguration(object sender, object data)
        {
            ShowExtraFieldsConfigRequest?.Invoke(sender, new ExtraFieldsConfigEventArgs { Data = data as IEntityExtraFieldData });
        }

        /// <summary>Lays the extra fields of one table in the panel of a view.</summary>
        public static void CreateSingleExtraTablePanels(object sender, string viewId, IEntityExtraFieldData dataContext, string panelName)
        {
            CreateSingleExtraTablePanelsRequest?.Invoke(sender, new ExtraFieldsPanelEventArgs { ViewId = viewId, DataContext = dataContext, PanelName = panelName });
        }

        public static void OnShowSwiftImportRequest(object sender, SwiftImportRequestEventArgs args)
        {
            ShowSwiftImportRequest?.Invoke(sender, args);
        }

        public static void RequestItemBatchInfo(object sender, ItemBatchInfoEventArgs args)
        {
            RequestItemBatchInfoEvent?.Invoke(sender, args);
        }

        public static void RequestItemSerialNumberInfo(object sender, ItemSerialNumberInfoEventArgs args)
        {
            RequestItemSerialNumberInfoEvent?.Invoke(sender, args);
        }

        public static void RequestItemCompositeInfo(object sender, ItemCompositeInfoEventArgs args)
        {
            RequestItemCompositeInfoEvent?.Invoke(sender, args);
        }

        /// <summary>The scheduler's resources (customers, users, items) changed: the scheduler reads them again.</summary>
        public static event EventHandler SchedulerResourceDataChanged;

        /// <summary>The users' tasks changed: the task views read them again.</summary>
        public static event EventHandler UserTasksDataChanged;

        /// <summary>The task layouts changed: the tasks' printing group of the ribbon is built again.</summary>
        public static event EventHandler TasksUserPrintingGroupRefreshRequest;

        public static void ChangeSchedulerResourceData()
        {
            SchedulerResourceDataChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void ChangeUserTasksData()
        {
            UserTasksDataChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void RefreshTasksUserPrintingGroup()
        {
            TasksUserPrintingGroupRefreshRequest?.Invoke(null, EventArgs.Empty);
        }

        public static void OnTextInfoRequest(object sender, TextInfoRequestEventArgs args)
        {
            TextInfoRequest?.Invoke(sender, args);
        }

        #endregion
    }

    public class MenuChangedEventArgs : EventArgs
    {
        public MenuChangedEventArgs(string groupName, MenuGroup changedMenu, string viewId)
        {
            GroupName = groupName;
            ChangedMenu = changedMenu;
            ViewId = viewId;
        }

        public string GroupName { get; }
        public MenuGroup ChangedMenu { get; }
        public string ViewId { get; }
    }

    /// <summary>A view's ribbon group (GroupName) to build again; the view with ViewId fills Group.</summary>
    public class UpdateEntityViewMenuEventArgs : EventArgs
    {
        public UpdateEntityViewMenuEventArgs(string groupName, string viewId)
        {
            GroupName = groupName;
            ViewId = viewId;
        }

        public string GroupName { get; }
        public string ViewId { get; }
        public MenuGroup Group { get; set; }
    }

    public class FileChooserDialogResult
    {
        public DialogResult DialogResult { get; set; } = DialogResult.None;
        public string FileName { get; set; }
    }

    public class FolderBrowserDialogResult
    {
        public DialogResult DialogResult { get; set; } = DialogResult.None;
        public string SelectedPath { get; set; }
    }

    public class PanelConfigEventArgs : EventArgs
    {
        public PanelConfigEventArgs()
        {
        }

        /// <summary>The panels of the view with the id are configured.</summary>
        public PanelConfigEventArgs(string viewId)
        {
            ViewId = viewId;
        }

        public string ViewId { get; set; }
        public string PanelName { get; set; }
        public object DataContext { get; set; }
    }

    public class ExtraFieldsConfigEventArgs : EventArgs
    {
        public IEntityExtraFieldData Data { get; set; }
    }

    public class ExtraFieldsPanelEventArgs : EventArgs
    {
        public string ViewId { get; set; }
        public string PanelName { get; set; }
        public IEntityExtraFieldData DataContext { get; set; }
        public object Data { get; set; }
    }
}
