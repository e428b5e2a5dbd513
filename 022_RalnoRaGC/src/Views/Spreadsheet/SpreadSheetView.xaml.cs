/*
 * Hosts a spreadsheet control for editing workbooks that come from local Excel files, from an XLS
 * stream sent by the view model, or from spreadsheet records in the database, and saves them back
 * to disk or to the database. The constructor creates the command objects and registers the two DB
 * custom functions. It also subscribes to workbook and view model events. View_Loaded then asks
 * the view model to check for an XLS import, which arrives through ImportXLS. The view model's
 * SpreadSheetIdInEdition and IsBeingEditedBase values, CurrentFile and the save-to-database
 * button's enabled state are shared state: LoadFromDB, OpenFile and new-document creation reset
 * them, and SaveToDB checks them before writing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Spreadsheet;
using DevExpress.Spreadsheet.Functions;
using Microsoft.Win32;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.SpreadSheet;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views.Spreadsheet;

public partial class SpreadSheetView : UserControl, IView<SpreadSheetViewModel>
{
    /// <summary>
    /// Used by LoadFromDB. SaveToDB uses its own provider instance for saving.
    /// </summary>
    private ConfigProvider configProvider = new ConfigProvider();

    /// <summary>
    /// Set to the control's Document once InitializeComponent has created the control. Every load,
    /// save and import below goes through it or through the control.
    /// </summary>
    private IWorkbook workbook;
    private SpreadSheetViewModel _viewModel;

    #region Commands

    private SpreadsheetCommand _fileSaveToDatabase;

    private SpreadsheetCommand _fileOpen;

    private SpreadsheetCommand _fileOpenDB;

    private SpreadsheetCommand _fileSaveAs;

    private SpreadsheetCommand _functionsDbExecute;

    private SpreadsheetCommand _functionsDbExecuteExt;
    #endregion

    /// <summary>
    /// The database record behind the open workbook. It is null for a new, file-loaded or imported
    /// workbook, and SaveToDB uses that null to tell an insert from an update.
    /// </summary>
    private SpreadsheetFile _currentFile;

    #region Constructor e Destructor

    public SpreadSheetView(SpreadSheetViewModel viewModel)
    {

        // Called once directly with null arguments so Tag holds a theme name from the start, and
        // again on each later application theme change.
        ApplyExcelTheme(null, null);
        ThemeManager.ApplicationThemeChanged += ApplyExcelTheme;



        // The commands are created before InitializeComponent, so the command properties already
        // return them when the XAML markup is built.
        _fileOpen = new SpreadsheetCommand(OpenFile);
        _fileOpenDB = new SpreadsheetCommand(LoadFromDB);
        _fileSaveAs = new SpreadsheetCommand(SaveAs);
        _fileSaveToDatabase = new SpreadsheetCommand(SaveToDB);
        _functionsDbExecute = new SpreadsheetCommand(FunctionExecuteQuery);
        _functionsDbExecuteExt = new SpreadsheetCommand(FunctionExecuteQueryExt);


        #region Designer Elements
        InitializeComponent();
        #endregion

        _viewModel = viewModel;
        workbook = spreadsheetControl1.Document;


        #region DbExecute Function
        var dbExecute = new DbExecuteFunction();

        // GlobalCustomFunctions is shared beyond this workbook. The name check keeps a second view
        // from registering the same function twice.
        if (!workbook.GlobalCustomFunctions.Contains(((IFunction)dbExecute).Name))
            workbook.GlobalCustomFunctions.Add(dbExecute);
        #endregion


        #region DbExecuteExt Function
        var dbExecuteExt = new DbExecuteExtFunction();

        if (!workbook.GlobalCustomFunctions.Contains(((IFunction)dbExecuteExt).Name))
            workbook.GlobalCustomFunctions.Add(dbExecuteExt);
        #endregion



        workbook.DocumentLoaded += workbook_DocumentLoaded;
        workbook.EmptyDocumentCreated += workbook_EmptyDocumentCreated;
        _viewModel.ImportXLS += ImportXLS;

        // OnViewLoaded and CheckXLS need the visual tree, so they run from Loaded rather than
        // here.
        this.Loaded += View_Loaded;
    }

    ~SpreadSheetView()
    {
        // A null view model means nothing was subscribed, so there is nothing to detach.
        if (_viewModel == null) return;
        workbook.DocumentLoaded -= workbook_DocumentLoaded;
        workbook.EmptyDocumentCreated -= workbook_EmptyDocumentCreated;
        _viewModel.ImportXLS -= ImportXLS;
    }

    #endregion

    #region Properties

    public SpreadsheetFile CurrentFile
    {
        get { return _currentFile; }
        set { _currentFile = value; }
    }


    #endregion

    #region Event Listeners

    void View_Loaded(object sender, RoutedEventArgs e)
    {
        // Detaching first makes the view model setup run once, even if the control is later
        // reloaded into another parent.
        this.Loaded -= View_Loaded;

        _viewModel.OnViewLoaded();

        _viewModel.CheckXLS();

    }

    /// <summary>
    /// A blank workbook has no database record. The edition state is cleared and saving to the
    /// database is re-enabled, so a later SaveToDB inserts a new record.
    /// </summary>
    void workbook_EmptyDocumentCreated(object sender, EventArgs e)
    {
        _viewModel.SpreadSheetIdInEdition = null;
        _viewModel.IsBeingEditedBase = false;
        biFileSaveToDatabase.IsEnabled = true;
        CurrentFile = null;
    }

    /// <summary>
    /// Appends a space to A1 and then restores the saved value, each inside its own
    /// BeginUpdate/EndUpdate pair. A1 ends unchanged but has gone through two committed edits; for
    /// example, 5 becomes the text "5 " and then 5 again.
    /// </summary>
    void workbook_DocumentLoaded(object sender, EventArgs e)
    {
        var worksheet = spreadsheetControl1.Document.Worksheets.FirstOrDefault();
        if (worksheet != null)
        {
            spreadsheetControl1.BeginUpdate();
            CellValue value = worksheet.Cells[0, 0].Value;
            worksheet.Cells[0, 0].Value = worksheet.Cells[0, 0].Value?.ToString() + " ";
            spreadsheetControl1.EndUpdate();
            spreadsheetControl1.BeginUpdate();
            worksheet.Cells[0, 0].Value = value;
            spreadsheetControl1.EndUpdate();
        }

    }

    void FunctionExecuteQuery()
    {
        // Writes the bare custom function name as the active cell's formula. The string must match
        // the Name of the function registered in the constructor.
        spreadsheetControl1.ActiveCell.Formula = "=DBEXECUTE";
    }

    void FunctionExecuteQueryExt()
    {
        spreadsheetControl1.ActiveCell.Formula = "=DBEXECUTEEXT";
    }

    public SpreadsheetCommand FileOpen
    {
        get { return _fileOpen; }
    }

    public SpreadsheetCommand FileOpenDB
    {
        get { return _fileOpenDB; }
    }

    public SpreadsheetCommand FileSaveAs
    {
        get { return _fileSaveAs; }
    }

    public SpreadsheetCommand FileSaveToDatabase
    {
        get { return _fileSaveToDatabase; }
    }

    public SpreadsheetCommand FunctionsDbExecute
    {
        get { return _functionsDbExecute; }
    }

    public SpreadsheetCommand FunctionsDbExecuteExt
    {
        get { return _functionsDbExecuteExt; }
    }

    /// <summary>
    /// Lists the stored spreadsheets the current user can see and lets them pick one in a dialog.
    /// It loads the chosen content as OpenXml, then asks the view model whether another user is
    /// editing that record; if so, saving to the database stays disabled.
    /// </summary>
    void LoadFromDB()
    {
        var allsheets = new SpreadsheetFileProvider().GetSpreadsheetFileListSummary(SystemSettings.CurrentUser);

        // The edition state is cleared before the dialog opens, so a cancelled dialog also leaves
        // saving enabled.
        _viewModel.SpreadSheetIdInEdition = null;
        _viewModel.IsBeingEditedBase = false;
        biFileSaveToDatabase.IsEnabled = true;

        if (allsheets.Count > 0)
        {
            SpreadsheetFile file = null;

            var importWindow = new OpenSpreadsheetView(allsheets, _viewModel);

            if (importWindow.ShowDialog() == true)
            {
                file = importWindow.CurrentFile;
                configProvider.Get(file);

                if (file != null)
                {
                    using (new WaitCursor())
                    {
                        CurrentFile = file;
                        // Manual mode is set before loading, and set again afterwards so the newly
                        // loaded content also stays in manual calculation whatever mode it was
                        // saved with.
                        workbook.DocumentSettings.Calculation.Mode = CalculationMode.Manual;
                        workbook.LoadDocument(file.Content, DevExpress.Spreadsheet.DocumentFormat.OpenXml);
                        workbook.DocumentSettings.Calculation.Mode = CalculationMode.Manual;
                    }

                    // SecondaryId is the key for the edition check and for the group lookup in
                    // SaveToDB.
                    _viewModel.SpreadSheetIdInEdition = file.SecondaryId;
                    _viewModel.CheckModelEdition(file.SecondaryId);
                    biFileSaveToDatabase.IsEnabled = !_viewModel.IsBeingEditedBase;

                }
            }
            //Caso o usuário cancele a janela MAS a variável CurrentFile já possuir uma planilha 
            //é feita a validação se a planilha ainda existe na lista de planilhas, caso não exista,
            //é criado um novo documento
            else if (_currentFile != null && allsheets != null && allsheets.Count > 0 && allsheets.FirstOrDefault(x => x.SecondaryId == _currentFile.SecondaryId) == null)
            {
                spreadsheetControl1.CreateNewDocument();
            }

        }
        else
        {
            // An empty list shows a message instead of an empty picker dialog.
            MessageDispatcher.ViewMessage(RalnoRa.Utils.Localization.Language.Translate(39317), RalnoRa.Utils.Localization.Language.Translate(39318));
        }

    }

    void SaveToDB()
    {
        //Se o arquivo esta sendo editado por algum usuario, deve-se soh exibir uma mensagem e sair do método
        if (_viewModel.IsBeingEditedBase)
        {
            MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(39314), RalnoRa.Utils.Localization.Language.Translate(39188));
            return;
        }

        // Commits any value still being typed in a cell, so the SaveDocument call below includes
        // it.
        spreadsheetControl1.CloseCellEditor(DevExpress.XtraSpreadsheet.CellEditorEnterValueMode.Default);

        bool isNew = true;
        int permissionType = 0;
        string name = "";
        List<UserGroupBE> groups = new List<UserGroupBE>();
        ConfigProvider provider = new ConfigProvider();
        SaveSpreadsheetView importWindow = new SaveSpreadsheetView();
        SpreadsheetFile file = new SpreadsheetFile();

        // An existing record pre-fills the dialog with its permission, name and groups, and the
        // record is updated rather than a new one created.
        if (CurrentFile != null)
        {
            isNew = false;
            file = _currentFile;
            importWindow.PermissionType = (int)_currentFile.PermissionType;
            importWindow.FileName = _currentFile.Description;
            importWindow.AccessUsersGroups = AssetsGroupsPermissionsProvider.GetGroups(_currentFile.SecondaryId);
            importWindow.ActualGuid = _currentFile.SecondaryId;
        }

        if (importWindow.ShowDialog() == true)
        {
            permissionType = importWindow.PermissionType;
            name = importWindow.FileName;
            groups = importWindow.AccessUsersGroups;

            // Ownership moves to the current user only for a new file or when the permission type
            // is AllUsers. Saving a group-restricted file keeps its existing owner.
            bool shouldUpdateOwner = isNew || (PermissionTypes)permissionType == PermissionTypes.AllUsers;
            if (shouldUpdateOwner)
            {
                file.UserId = SystemSettings.CurrentUser.Id;
            }

            file.Description = name;
            // The workbook is always serialized as OpenXml, the same format LoadFromDB reads back.
            file.Content = workbook.SaveDocument(DevExpress.Spreadsheet.DocumentFormat.OpenXml);
            file.PermissionType = (PermissionTypes)permissionType;

            if (provider.Save(file))
            {
                // Group permissions are replaced, not merged. All rows for the file id are
                // deleted, then one row is saved for each chosen group; any other permission type
                // only deletes. For example, a file that moves from three groups to AllUsers ends
                // with no group rows.
                if ((PermissionTypes)permissionType == PermissionTypes.UserGroups)
                {
                    AssetsGroupsPermissionsProvider.Delete(file.Id.ToString());
                    for (int i = 0; i < groups.Count; i++)
                    {
                        AssetsGroupsPermissionsProvider.Save(file.Id.ToString(), groups[i].Id);
                    }
                }
                else
                {
                    AssetsGroupsPermissionsProvider.Delete(file.Id.ToString());
                }

                // A new record becomes current only after a successful save, so a failed save
                // keeps the previous CurrentFile.
                CurrentFile = file;

                if (isNew)
                {
                    MessageDispatcher.ViewMessage(RalnoRa.Utils.Localization.Language.Translate(34805), RalnoRa.Utils.Localization.Language.Translate(34806, file.Description));
                }
                else
                {
                    MessageDispatcher.ViewMessage(RalnoRa.Utils.Localization.Language.Translate(34801), RalnoRa.Utils.Localization.Language.Translate(34802, file.Description));
                }

            }
            else
            {
                // On failure the message differs only by whether an insert or an update was
                // attempted.
                if (isNew)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(34803), RalnoRa.Utils.Localization.Language.Translate(34807, file.Description));
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(34803), RalnoRa.Utils.Localization.Language.Translate(34804, file.Description));
                }
            }

        }

    }

    /// <summary>
    /// CurrentFile is not changed here. If a database record was open before, a later SaveToDB
    /// still updates that record with this file's content.
    /// </summary>
    void OpenFile()
    {
        OpenFileDialog openFileDialog1 = new OpenFileDialog();
        openFileDialog1.DefaultExt = ".xlsx";
        openFileDialog1.Filter = "Excel Files (*.xlsx)|*.xlsx|Excel Files (*.xls)|*.xls";
        // GetFullPath resolves this against the process's current directory, two levels up, into
        // an xls folder.
        openFileDialog1.InitialDirectory = Path.GetFullPath("..//..//xls");

        if (openFileDialog1.ShowDialog() == true)
        {
            _viewModel.SpreadSheetIdInEdition = null;
            _viewModel.IsBeingEditedBase = false;

            string filePath = openFileDialog1.FileName;
            spreadsheetControl1.LoadDocument(filePath);
            biFileSaveToDatabase.IsEnabled = true;
        }
    }

    /// <summary>
    /// Writes to the chosen path with no database or edition state changes.
    /// </summary>
    void SaveAs()
    {
        SaveFileDialog saveFileDialog1 = new SaveFileDialog();
        saveFileDialog1.FileName = "Excel";
        saveFileDialog1.DefaultExt = ".xlsx";
        saveFileDialog1.Filter = "Excel Files (*.xlsx)|*.xlsx|Excel Files (*.xls)|*.xls";
        saveFileDialog1.InitialDirectory = Path.GetFullPath("..//..//xls");

        if (saveFileDialog1.ShowDialog() == true)
        {
            string filePath = saveFileDialog1.FileName;
            spreadsheetControl1.SaveDocument(filePath);
        }

    }

    /// <summary>
    /// Loads the stream as legacy XLS. A one-shot DocumentLoaded handler is then attached; on the
    /// next load it auto-fits every used column of the first sheet, sets zoom to 100 and removes
    /// itself.
    /// </summary>
    void ImportXLS(Stream stream)
    {
        spreadsheetControl1.LoadDocument(stream, DevExpress.Spreadsheet.DocumentFormat.Xls);

        // If the load gave no document or no first sheet, no handler is attached.
        if (spreadsheetControl1.Document == null || spreadsheetControl1.Document.Worksheets[0] == null)
        {
            return;
        }

        EventHandler onDocumentLoaded = null;

        // The handler is declared first and assigned here so the lambda can refer to itself when
        // unsubscribing.
        onDocumentLoaded = (a, b) =>
        {
            var sheet = spreadsheetControl1.Document.Worksheets[0];
            sheet.Columns.AutoFit(0, sheet.Columns.LastUsedIndex);
            sheet.ActiveView.Zoom = 100;
            spreadsheetControl1.DocumentLoaded -= onDocumentLoaded;
        };

        spreadsheetControl1.DocumentLoaded += onDocumentLoaded;
    }


    #endregion

    #region IView Members

    public SpreadSheetViewModel ViewModel
    {
        get { return _viewModel; }
    }


    public event EventHandler<ViewClosedEventArgs> ViewClosed;

    public object Ribbon
    {
        // This view supplies no ribbon of its own.
        get { return null; }
    }

    public void LoadDataTable(DataTable dt)
    {
        // Imports the table into the active sheet starting at A1. The false argument leaves out a
        // header row of column names.
        workbook.Worksheets.ActiveWorksheet.Import(dt, false, 0, 0);
    }



    #endregion

    #region IView<SpreadSheetViewModel> Members


    public string ViewId
    {
        get { return _viewModel.ViewId; }
    }

    /// <summary>
    /// Before the first load, View_Loaded already calls CheckXLS, so here it runs only for a view
    /// that is already loaded.
    /// </summary>
    public void Show()
    {
        if (this.IsLoaded)
        {
            _viewModel.CheckXLS();
        }
    }

    public void Show(object Entity)
    {
    }

    /// <summary>
    /// Closes the hosting DocumentPanel when the view sits in one through a ContentPresenter. Any
    /// exception from that step is swallowed, so the view model and ViewClosed listeners are still
    /// notified.
    /// </summary>
    public void Close()
    {
        try
        {
            if (this.Parent is ContentPresenter)
            {
                var contentPresenter = (ContentPresenter)this.Parent;
                if (contentPresenter.Parent is DevExpress.Xpf.Docking.DocumentPanel)
                {
                    //Fecha a janela atual
                    ((DevExpress.Xpf.Docking.DocumentPanel)contentPresenter.Parent).Closed = true;
                }
            }
        }
        catch (Exception e)
        {
        }

        _viewModel.OnViewClosed();

        OnViewClosed();
    }

    void OnViewClosed()
    {
        // Detaches the static theme handler, which would otherwise keep this view reachable from
        // ThemeManager.
        ThemeManager.ApplicationThemeChanged -= this.ApplyExcelTheme;

        if (ViewClosed != null)
        {
            // Listeners identify the closed view by the view model's ViewId.
            ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
            ViewClosed(this, e);
        }
    }

    #endregion

    #region IView Members


    public WindowTypes Type
    {
        get { return WindowTypes.Report; }
    }

    ViewModelBase IView.ViewModel
    {
        get { return _viewModel; }
    }

    #endregion



    /// <summary>
    /// Stores the current theme name in Tag, with Office2007 renamed to Office2010; for example,
    /// "Office2007Black" becomes "Office2010Black". A null or empty name is stored unchanged.
    /// </summary>
    private void ApplyExcelTheme(DependencyObject sender, ThemeChangedRoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(ThemeManager.ActualApplicationThemeName))
        {
            this.Tag = ThemeManager.ActualApplicationThemeName;
        }
        else
        {
            this.Tag = ThemeManager.ActualApplicationThemeName.Contains("Office2007")
                ? ThemeManager.ActualApplicationThemeName.Replace("Office2007", "Office2010")
                : ThemeManager.ActualApplicationThemeName;
        }
    }
}
