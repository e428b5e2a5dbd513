/*
 * A WPF control edits one covenants agreement through its view model and answers two view-model
 * requests: one opens an assignment wizard, the other a selection dialog. The view-model
 * constructor subscribes to those requests and to Loaded, and the finalizer unsubscribes. On first
 * load, the description editor's two buttons are detached into a private collection and put back
 * only when the agreement's description-in-document flag is set; the check box handlers later add
 * or remove them. Show binds an existing entity or starts a new one. Close marks the hosting panel
 * closed, notifies the view model, then raises ViewClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CovenantsAgreementGenericView.xaml
    /// </summary>
    public partial class CovenantsAgreementGenericView : UserControl, IView<Core.ViewModel.CovenantsAgreementGenericViewModel>, IViewConfig
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, which is why the finalizer checks
        /// it.
        /// </summary>
        private CovenantsAgreementGenericViewModel _viewModel;
        /// <summary>
        /// Keeps the help and parse buttons after they are taken off the description editor; once
        /// it is non-empty, the Loaded handler knows the detach already ran.
        /// </summary>
        private ButtonInfoCollection myButtons = new ButtonInfoCollection();
        private EntityModelSettings _defaultSettings;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;  

        public CovenantsAgreementGenericView(CovenantsAgreementGenericViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;

            // These handlers are removed again in the finalizer, so the two subscriptions must
            // stay paired with those removals.
            _viewModel.AssignCovenantToCustomersRequest += AssignCovenantToCustomersRequest;
            _viewModel.SelectItemAttributeRequest += _viewModel_SelectItemAttributeRequest;
            Loaded += CovenantsAgreementGenericView_Loaded;
            
        }
        /// <summary>
        /// Unsubscribes the two request handlers when the control is finalized, and returns early
        /// when no view model was ever attached.
        /// </summary>
        ~CovenantsAgreementGenericView()
        {
            if (_viewModel == null)
            {
                return;
            }
            _viewModel.AssignCovenantToCustomersRequest -= AssignCovenantToCustomersRequest;
            _viewModel.SelectItemAttributeRequest -= _viewModel_SelectItemAttributeRequest;
        }
        private void AssignCovenantToCustomersRequest(object sender, EventArgs e)
        {
            // The manager is built with the current agreement and not stored.
            new AssignCovenantToCustomersWizardManager(_viewModel.CovenantsAgreement);
        }

        private void _viewModel_SelectItemAttributeRequest(object sender, SelectItemAttributeEventArgs e)
        {
            var view = new SelectItemAttributeView(e);
            // The event args go to the dialog, which runs modally, so this handler returns only
            // after the dialog closes.
            view.ShowDialog();
        }

        void CovenantsAgreementGenericView_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once for one control, so this guard keeps the buttons
            // from being detached a second time.
            if(myButtons != null && myButtons.Count > 0) {
                return;
            }

            // Expects the editor to declare at least two buttons, with help at index 0 and parse
            // at index 1.
            ButtonInfo buttonHelp = uiCovenantsAgreementDescriptionValue.Buttons[0] as ButtonInfo;
            ButtonInfo buttonParse = uiCovenantsAgreementDescriptionValue.Buttons[1] as ButtonInfo;

            myButtons.Add(buttonHelp);
            myButtons.Add(buttonParse);

            // Removing index 0 twice takes off both buttons, because the second one shifts down to
            // index 0 after the first removal.
            uiCovenantsAgreementDescriptionValue.Buttons.RemoveAt(0);
            uiCovenantsAgreementDescriptionValue.Buttons.RemoveAt(0);

            // When the flag is false the buttons stay off; CheckBox_Checked can restore them later
            // from myButtons.
            if(_viewModel.CovenantsAgreement.DescriptionInDocument)
            {
                uiCovenantsAgreementDescriptionValue.Buttons.Add(myButtons[0]);
                uiCovenantsAgreementDescriptionValue.Buttons.Add(myButtons[1]);
            }

            // LoadSettings is a no-op here, so the view model's load hook runs first and
            // SetModelCA runs last.
            _viewModel.OnViewLoaded();
            LoadSettings();
            _viewModel.SetModelCA();
        }

        /// <summary>
        /// Only builds the visual tree: no view model is attached and nothing is subscribed.
        /// </summary>
        public CovenantsAgreementGenericView()
        {
            InitializeComponent();
        }

        public CovenantsAgreementGenericViewModel ViewModel
        {
            get { return _viewModel as CovenantsAgreementGenericViewModel; }
        }

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        /// <summary>
        /// DataContext is set before the agreement is assigned; an entity that is not a
        /// CovenantsAgreement throws InvalidCastException at the cast.
        /// </summary>
        public void Show(object Entity)
        {
            this.DataContext = _viewModel;
            _viewModel.CovenantsAgreement = (CovenantsAgreement)Entity;
            this.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Binds and shows the control first, then asks the view model to create a new entity for
        /// the given parameter string.
        /// </summary>
        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
            _viewModel.NewEntity(new CommandParameter("CovenantsAgreementGeneric"));
        }
        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }
        

        public void Close()
        {
            // When the parent is not a DocumentPanel, t is null, and the exception is swallowed so
            // closing still goes on.
            try
            {
                DocumentPanel t = this.Parent as DocumentPanel;
                t.Closed = true;
            }
            catch (Exception)
            {
            }
            // The view model is told it is closed before ViewClosed listeners run.
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        private void OnViewClosed()
        {
            if(ViewClosed != null)
            {
                var args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this,args);
            }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public IView Iview => this;



        public object RootGroup
        {
            get { return this.uiRootGroup; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public object ExtraFieldsPanel
        {
            get { return uiLayoutManager.GetItem(GC.Utils.Utils.ExtraFieldsPanelName); }
        }

        public bool AllowIncludeReports
        {
            get { return true; }
        }


        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase { get { return _viewModel; } }

        /// <summary>
        /// Settings persistence does nothing for this view: save and load return at once, and no
        /// settings id is supplied.
        /// </summary>
        public void SaveSettings()
        {
            return;
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            return;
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

        private void uiDescriptionHelp_EventButtonClick(object sender, RoutedEventArgs e)
        {
            // Builds the help text from one translated template that takes fifteen further
            // translated strings as arguments, then shows it in an information box.
            string _msg = RalnoRa.Utils.Localization.Language.Translate(31937, new string[]
            {
                RalnoRa.Utils.Localization.Language.Translate(31938),
                RalnoRa.Utils.Localization.Language.Translate(31939),
                RalnoRa.Utils.Localization.Language.Translate(31940),
                RalnoRa.Utils.Localization.Language.Translate(31941),
                RalnoRa.Utils.Localization.Language.Translate(31942),
                RalnoRa.Utils.Localization.Language.Translate(31943),
                RalnoRa.Utils.Localization.Language.Translate(31944),
                RalnoRa.Utils.Localization.Language.Translate(31945),
                RalnoRa.Utils.Localization.Language.Translate(31946),
                RalnoRa.Utils.Localization.Language.Translate(31947),
                RalnoRa.Utils.Localization.Language.Translate(31948),
                RalnoRa.Utils.Localization.Language.Translate(31949),
                RalnoRa.Utils.Localization.Language.Translate(31950),
                RalnoRa.Utils.Localization.Language.Translate(31951),
                RalnoRa.Utils.Localization.Language.Translate(31952)
            });
            MessageDispatcher.Show(_msg, RalnoRa.Utils.Localization.Language.Translate(33687), MessageButton.OK, MessageImage.Information);
        }

        private void uiDescriptionHelp_EventButton2Click(object sender, RoutedEventArgs e)
        {
            // Previews the description with its functions evaluated, passing today's date for both
            // date arguments.
            string description = _viewModel.ParseFunctionsInDescription(uiCovenantsAgreementDescriptionValue.Text, DateTime.Today, DateTime.Today);
            MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(33688) + description, RalnoRa.Utils.Localization.Language.Translate(33689), MessageButton.OK, MessageImage.Information);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Acts only when at least two buttons are present, so unchecking again, or before they
            // were ever shown, changes nothing.
            if (uiCovenantsAgreementDescriptionValue.Buttons != null && uiCovenantsAgreementDescriptionValue.Buttons.Count > 1)
            {
                uiCovenantsAgreementDescriptionValue.Buttons.RemoveAt(0);
                uiCovenantsAgreementDescriptionValue.Buttons.RemoveAt(0);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Re-adds the buttons only when the editor has none, which prevents duplicates; before
            // the first Loaded, myButtons is empty and nothing happens.
            if (uiCovenantsAgreementDescriptionValue.Buttons.Count == 0 && myButtons.Count > 0)
            {
                uiCovenantsAgreementDescriptionValue.Buttons.Add(myButtons[0]);
                uiCovenantsAgreementDescriptionValue.Buttons.Add(myButtons[1]);
            }
        }

        private void uiCovenantsAgreementNameValue_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Empty text keeps the previous value, while other text is stored trimmed, so "  ABC "
            // becomes "ABC" and all-whitespace text becomes an empty string.
            if (!string.IsNullOrEmpty((sender as TextEdit).Text))
            {
                _viewModel.PrevCustomerKeyId = (sender as TextEdit).Text.Trim();
            }
        }
    }
}
