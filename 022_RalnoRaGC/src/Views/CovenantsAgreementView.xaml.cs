/*
 * Code-behind for a WPF user control that edits covenants agreements through a
 * CovenantsAgreementViewModel and implements IView so a host can show, close and persist it. The
 * constructor saves the XAML layout of uiLayoutManager as Base64 defaults and subscribes to load
 * and view-model request events. On load the view asks the model for a new CovenantsAgreement,
 * restores saved layout over those defaults and calls SetModelCA. The description editor's first
 * two buttons are detached once its control loads. They are added back at that point when the
 * current agreement has DescriptionInDocument set, and afterwards the checkbox handlers add or
 * remove them. Grid selection copies the chosen agreement into the view model.
 */
#region prolog
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using DevExpress.Xpf.Editors;
using static RalnoRa.Utils.Localization;
#endregion
namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class CovenantsAgreementView : UserControl, IView<CovenantsAgreementViewModel>
    {
        private CovenantsAgreementViewModel _viewModel;
        /// <summary>
        /// Layout captured in the constructor before any saved settings are restored; it is the
        /// fallback passed to RestoreLayout and is exposed through DefaultSettings.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// Holds the description editor's first two buttons after they are detached, so the same
        /// button objects can be put back into the editor later.
        /// </summary>
        private ButtonInfoCollection myButtons = new ButtonInfoCollection();
        /// <summary>
        /// Set once the buttons have been captured; the checkbox handlers leave the editor's
        /// buttons alone until then.
        /// </summary>
        private bool initButtons = false;

        public CovenantsAgreementView(CovenantsAgreementViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;

            // Saved right after InitializeComponent and before LoadSettings runs, so the defaults
            // hold the XAML layout together with the panel names and count.
            var stream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()),
                Utils.Extensions.GetPanelsName(uiLayoutManager), Utils.Extensions.GetPanelsCount(uiLayoutManager));

            // Both Loaded handlers unsubscribe themselves, so their work runs once even if WPF
            // raises Loaded again.
            this.Loaded += View_Loaded;
            this.CovenantsAgreementControl.Loaded += new RoutedEventHandler(CovenantsAgreementControl_Loaded);
            // Through these events the view model asks the view to clear the grid selection or to
            // open an attribute picker; the finalizer detaches them.
            _viewModel.RemoveSelectedItemRequest += _viewModel_RemoveSelectedItemRequest;
            _viewModel.SelectItemAttributeRequest += _viewModel_SelectItemAttributeRequest;
        }

        /// <summary>
        /// Detaches the two view-model handlers; it returns early when no view model was set.
        /// </summary>
        ~CovenantsAgreementView()
        {
            if (_viewModel == null) return;
            _viewModel.RemoveSelectedItemRequest -= _viewModel_RemoveSelectedItemRequest;
            _viewModel.SelectItemAttributeRequest -= _viewModel_SelectItemAttributeRequest;
        }

        /// <summary>
        /// Opens a modal SelectItemAttributeView built from the event arguments; ShowDialog blocks
        /// until the dialog closes.
        /// </summary>
        private void _viewModel_SelectItemAttributeRequest(object sender, SelectItemAttributeEventArgs e)
        {
            SelectItemAttributeView dialogView = new SelectItemAttributeView(e);
            dialogView.ShowDialog();
        }

        private void _viewModel_RemoveSelectedItemRequest(object sender, EventArgs e)
        {
            gc1.SelectedItem = null;
        }

        void CovenantsAgreementControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.CovenantsAgreementControl.Loaded -= CovenantsAgreementControl_Loaded;
            // Runs the capture only once: if myButtons already holds buttons, nothing below runs,
            // not even OnViewLoaded.
            if (myButtons != null && myButtons.Count > 0) return;

            // Indexing Buttons[1] requires the editor to define at least two buttons.
            myButtons.Add(uiCovenantsAgreementDescriptionValue.Buttons[0]);
            myButtons.Add(uiCovenantsAgreementDescriptionValue.Buttons[1]);

            // Index 0 is removed twice because the second button shifts to index 0 once the first
            // is gone.
            uiCovenantsAgreementDescriptionValue.Buttons.RemoveAt(0);
            uiCovenantsAgreementDescriptionValue.Buttons.RemoveAt(0);

            // Buttons are put back only for an existing agreement whose description is in the
            // document; with no agreement they stay detached.
            if (_viewModel.CovenantsAgreement != null && _viewModel.CovenantsAgreement.DescriptionInDocument)
            {
                uiCovenantsAgreementDescriptionValue.Buttons.Add(myButtons[0]);
                uiCovenantsAgreementDescriptionValue.Buttons.Add(myButtons[1]);
            }

            // From here on the checkbox handlers may add or remove the buttons.
            initButtons = true;

            _viewModel.OnViewLoaded();
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The new entity is requested by the CovenantsAgreement type name before layout is
            // restored.
            _viewModel.NewEntity(new CommandParameter(typeof(CovenantsAgreement).Name));
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings(LoadSettingsMode.All);
            _viewModel.SetModelCA();
        }

        public CovenantsAgreementViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        /// <summary>
        /// DataContext is set before the control becomes visible, so bindings resolve against the
        /// view model.
        /// </summary>
        public void Show()
        {
            this.SetBinding();
            this.Visibility = Visibility.Visible;
        }

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public void Show(object Entity)
        {
        }

        /// <summary>
        /// Marks the hosting DocumentPanel closed. A non-DocumentPanel parent fails the cast, and a
        /// null parent fails on the assignment. Either exception is swallowed, so the view model
        /// and ViewClosed subscribers are still notified.
        /// </summary>
        public void Close()
        {
            try
            {
                ((DocumentPanel) this.Parent).Closed = true;
            }
            catch (Exception)
            {
            }
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// Raises ViewClosed with the view model's ViewId, only when a handler is subscribed.
        /// </summary>
        private void OnViewClosed()
        {
            if (this.ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                this.ViewClosed(this, args);
            }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.None; }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public IView Iview
        {
            get { return this; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public bool AllowIncludeReports
        {
            get { return false; }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get
            {
                return _viewModel;
            }
        }

        /// <summary>
        /// Serializes the current layout to Base64 and passes it, with the layout manager and view
        /// model, to SaveViewSettings; any exception is swallowed, so a failed save is not
        /// reported.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                var stream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(stream);
                Utils.Utils.SaveViewSettings(this.uiLayoutManager, this._viewModel,
                    Convert.ToBase64String(stream.ToArray()), false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies stored settings through RestoreLayout with the constructor's defaults; on an
        /// exception the current layout is left as it is.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, this._viewModel, loadMode, this._defaultSettings);
            }
            catch (Exception)
            {
            }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        private void GridControl_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            // CalcNextDate stays false while the selection and its periodicity are copied into the
            // view model, and it is set true again even when the new item is null or not a
            // CovenantsAgreement.
            _viewModel.CalcNextDate = false;
            CovenantsAgreement obj = e.NewItem as CovenantsAgreement;
            _viewModel.CovenantsAgreement = obj;
            // The view model's agreement is the object just assigned, so it is checked for null
            // first and a null selection, such as after clearing it, skips this.
            if (obj != null && _viewModel.CovenantsAgreement.PeriodicityValue == 0)
                _viewModel.CovenantsAgreement.PeriodicityValue = obj.PeriodicityValue;
            _viewModel.CalcNextDate = true;
        }

        /// <summary>
        /// Shows an information message built from translation 31937 with the fifteen translated
        /// strings 31938 through 31952 passed as arguments, titled with translation 33687.
        /// </summary>
        private void uiDescriptionHelp_EventButtonClick(object sender, RoutedEventArgs e)
        {
            MessageDispatcher.Show(
                Language.Translate(31937, 
                Language.Translate(31938),
                Language.Translate(31939),
                Language.Translate(31940),
                Language.Translate(31941),
                Language.Translate(31942),
                Language.Translate(31943),
                Language.Translate(31944),
                Language.Translate(31945),
                Language.Translate(31946),
                Language.Translate(31947),
                Language.Translate(31948),
                Language.Translate(31949), 
                Language.Translate(31950),
                Language.Translate(31951),
                Language.Translate(31952)), 
                Language.Translate(33687), MessageButton.OK, MessageImage.Information);
        }

        private void uiDescriptionHelp_EventButton2Click(object sender, RoutedEventArgs e)
        {
            // Expands the functions in the editor's current text, passing today's date as both
            // date arguments, and shows the result after the text of translation 33688.
            string description = _viewModel.ParseFunctionsInDescription(uiCovenantsAgreementDescriptionValue.Text, DateTime.Today, DateTime.Today);

            MessageDispatcher.Show(Language.Translate(33688)
                + description, Language.Translate(33689), MessageButton.OK, MessageImage.Information);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Adds the stored buttons only when the editor has none, buttons were captured and
            // initialization finished, so repeated check events add no duplicates.
            if (uiCovenantsAgreementDescriptionValue.Buttons.Count == 0 && myButtons.Count > 0 && initButtons)
            {
                uiCovenantsAgreementDescriptionValue.Buttons.Add(myButtons[0]);
                uiCovenantsAgreementDescriptionValue.Buttons.Add(myButtons[1]);
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Removes the first two buttons only when at least two are present and initialization
            // finished; positions 0 and 1 are where the stored buttons are added back.
            if(uiCovenantsAgreementDescriptionValue.Buttons != null && uiCovenantsAgreementDescriptionValue.Buttons.Count > 1 && initButtons) 
            {
                uiCovenantsAgreementDescriptionValue.Buttons.RemoveAt(0);
                uiCovenantsAgreementDescriptionValue.Buttons.RemoveAt(0);
            }
        }
    }
}
