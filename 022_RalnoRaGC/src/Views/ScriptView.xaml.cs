/*
 * Hosts a script entity editor inside a DevExpress docking layout and implements the IView
 * contract, through which the host gets the ribbon, the layout, the settings and the view model.
 * The editor text is two-way bound to the view model's ScriptData. Brace folding is recomputed on
 * key release and whenever the view model raises RefreshFoldingManagerRequest. The view model
 * starts a file import by raising OpenScript; the view shows the file dialog and hands back the
 * file name and its lines. The constructor serializes the initial dock layout as Base64 default
 * settings, and the first Loaded event restores the layout from settings. Closing marks the
 * hosting DocumentPanel as closed and raises ViewClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Utils;
using RalnoRa.UI;
using RalnoRa.Utils;
using DevExpress.Xpf.Docking;

using RalnoRa.GC.Core;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using AvalonEdit.Sample;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using System.IO;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ScriptView.xaml
    /// </summary>
    public partial class ScriptView : UserControl, IView<ScriptViewModel>
    {
        private ScriptViewModel _viewModel;
        /// <summary>
        /// Captured in the constructor, before any stored layout is restored, so it holds the
        /// layout defined in XAML.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        private FoldingManager foldingManager;
        private BraceFoldingStrategy foldingStrategy;

        public ScriptView(ScriptViewModel ViewModel)
        {
            _viewModel = ViewModel;

            InitializeComponent();
            this.DataContext = _viewModel;

            // The layout is serialized here, before View_Loaded runs LoadSettings, so the defaults
            // reflect the untouched layout.
            MemoryStream stream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(stream);
            // The panel names and panel count are stored together with the Base64 layout.
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            _viewModel.OpenScript += new EventHandler(OpenScript);
            _viewModel.RefreshFoldingManagerRequest += new EventHandler<EventArgs>(_viewModel_RefreshFoldingManagerRequest);
            Loaded += new RoutedEventHandler(View_Loaded);

            SetAvalonTextEditorControl();
        }

        /// <summary>
        /// Detaches the two view-model handlers attached in the constructor.
        /// </summary>
        ~ScriptView()
        {
            _viewModel.OpenScript -= new EventHandler(OpenScript);
            _viewModel.RefreshFoldingManagerRequest -= new EventHandler<EventArgs>(_viewModel_RefreshFoldingManagerRequest);
        }

        private void SetAvalonTextEditorControl()
        {
            var highlightingDef = new HighlightingDefinitionTypeConverter();
            // Turns off the default button of the editor's button-edit wrapper.
            this.myEditorDev.ButtonEditControl.AllowDefaultButton = false;
            // With the PropertyChanged trigger, ScriptData is updated on every text change instead
            // of when focus is lost.
            BindingOperations.SetBinding(this.myEditorDev.AvalonTextEditorControl, AvalonTextEditor.DocumentTextProperty, new System.Windows.Data.Binding("ScriptData") { Source = _viewModel, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            this.myEditorDev.AvalonTextEditorControl.SyntaxHighlighting = (ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition)highlightingDef.ConvertFrom("C#");
            // Folding is installed on the inner AvalonEdit text area, and the initial folds are
            // computed at once.
            foldingManager = ICSharpCode.AvalonEdit.Folding.FoldingManager.Install(this.myEditorDev.AvalonTextEditorControl.TextArea);
            foldingStrategy = new BraceFoldingStrategy();
            foldingStrategy.UpdateFoldings(foldingManager, this.myEditorDev.AvalonTextEditorControl.Document);
        }

        /// <summary>
        /// Lets the view model request new folds after it changes the text itself, for example
        /// after loading a file.
        /// </summary>
        private void _viewModel_RefreshFoldingManagerRequest(object sender, System.EventArgs e)
        {
            foldingStrategy.UpdateFoldings(foldingManager, this.myEditorDev.AvalonTextEditorControl.Document);
        }

        private void OpenScript(object sender, System.EventArgs e)
        {
            // Shows a WinForms file dialog limited to .cs files; when the dialog is cancelled
            // nothing changes.
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            openFileDialog1.Filter = "Script files (*.cs) | *.cs";
            // The relative path is resolved against the process's current working directory.
            openFileDialog1.InitialDirectory = System.IO.Path.GetFullPath(@"..//..//ScriptSamples");
            openFileDialog1.Title = RalnoRa.Utils.Localization.Language.Translate(35975);
            
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var lines = File.ReadAllLines(openFileDialog1.FileName);
                // Passes only the bare file name and the file's lines to the view model.
                _viewModel.SetScriptFile(System.IO.Path.GetFileName(openFileDialog1.FileName), lines);
            }
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so this setup runs only on the first Loaded event, even if the
            // control is loaded again.
            Loaded -= new RoutedEventHandler(View_Loaded);
            _viewModel.OnViewLoaded();
            // The view model is notified before the layout is restored.
            this.LoadSettings();
        }

        public ScriptViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        #region IView Members

        public System.Object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId { get { return _viewModel.ViewId; } }

        public void Show() { }

        public void Show(Object Entity)
        {
            // The entity is cast to Script, so any other type throws InvalidCastException.
            _viewModel.EditEntity((RalnoRa.Entities.Script)Entity); 
        }
        
        public void Close()
        {
            // Failing to reach the hosting DocumentPanel is ignored; the view model and the
            // listeners are still notified below.
            try
            {
                var contentPresenter = this.Parent as ContentPresenter;
                if (contentPresenter != null)
                {
                    DevExpress.Xpf.Docking.DocumentPanel contentPanel = contentPresenter.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (contentPanel != null)
                        contentPanel.Closed = true;
                }
            }
            catch (Exception) { }

            _viewModel.OnViewClosed();
            this.OnViewClosed();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // Listeners identify the closed view by the view model's ViewId.
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        RalnoRa.Framework.ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get
            {
                return RalnoRa.Utils.WindowTypes.Entity;
            }
        }

        public IView Iview
        {
            get
            {
                return this;
            }
        }

        public object RootGroup
        {
            get
            {
                return this.uiRootGroup;
            }
        }

        public EntityModelSettings DefaultSettings
        {
            get
            {
                return this._defaultSettings;
            }
        }

        public bool AllowIncludeReports
        {
            get
            {
                return false;
            }
        }

        public Object DockLayoutManager
        {
            get
            {
                return this.uiLayoutManager;
            }
        }

        public RalnoRa.Framework.ViewModelBase ViewModelBase
        {
            get
            {
                return this._viewModel;
            }
        }

        public Object ExtraFieldsPanel
        {
            // Looks up the extra-fields panel in the layout by its shared name.
            get { return uiLayoutManager.GetItem(RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName); }
        }

        public void SaveSettings()
        {
            // Serializes the current layout to Base64 and stores it with the view model's
            // settings; any error is swallowed.
            try
            {
                MemoryStream stream = new MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(stream);
                RalnoRa.GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(stream.ToArray()));
            }
            catch (Exception) { }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Restores the layout using the requested mode, with the constructor's defaults
                // passed along; errors are swallowed.
                RalnoRa.GC.Utils.Utils.RestoreLayout(this.uiLayoutManager, _viewModel, loadMode, this._defaultSettings);
            }
            catch (Exception) { }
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

        private void uiButtonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens with the currently saved groups and is owned by the main window.
            UserGroupChooserDialogView view = new UserGroupChooserDialogView(_viewModel.SavedPermissionGroups);
            view.Owner = Application.Current.MainWindow;
            // A false or null dialog result keeps the existing groups.
            if (view.ShowDialog().GetValueOrDefault())
            {
                // Save the permissions filters
                _viewModel.SavedPermissionGroups = view.SelectedGroups.Cast<UserGroupBE>().ToList();
            }
        }

        private void myEditorDev_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Recomputes the folds after each key release in the editor.
            if (foldingStrategy != null)
                foldingStrategy.UpdateFoldings(foldingManager, this.myEditorDev.AvalonTextEditorControl.Document);
        }
    }
}
