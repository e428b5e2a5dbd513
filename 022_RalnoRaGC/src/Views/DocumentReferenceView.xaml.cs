/*
 * Runs a modal, two-step dialog whose state lives in a DocumentReferenceViewModel. The window
 * binds to the view model, passes each button press to one of its methods, and switches steps by
 * flipping IsStep2Visible. On first load it lets the view model prepare, then closes at once with
 * a warning if no document types are available. Buttons that move lines or quantities refresh both
 * detail grids afterwards. The dialog result comes from Confirm (true only after a successful
 * save) or from Cancel and failures (false).
 */
namespace RalnoRa.GC.Views
{
    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Ribbon;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core.ViewModel;
    using RalnoRa.GC.Utils;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    public partial class DocumentReferenceView : DevExpress.Xpf.Core.DXWindow, IView<DocumentReferenceViewModel>
    {
        private DocumentReferenceViewModel _viewModel;

        public DocumentReferenceView(DocumentReferenceViewModel viewModel)
        {
            // The DataContext is set before InitializeComponent so the bindings in the markup find
            // the view model when they are first created.
            this._viewModel = viewModel;
            this.DataContext = this._viewModel;
            new DXToolWindow(this, new DXToolWindowStyle());
            this.InitializeComponent();

            this.PreviewKeyDown += new KeyEventHandler(App.ShortcutKeyManager.KeyDownShortcut);
            this.Loaded += new RoutedEventHandler(this.View_Loaded);
        }

        /// <summary>
        /// The handler unsubscribes itself, so view-model initialisation and the check below run
        /// only on the first load.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(this.View_Loaded);
            this._viewModel.OnViewLoaded();

            // A null or empty DocumentTypesList after OnViewLoaded leaves nothing to reference, so
            // the user is warned and the dialog closes with a false result.
            if (this._viewModel.DocumentTypesList != null && this._viewModel.DocumentTypesList.Count > 0) return;

            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33943), Language.Translate(33944));
            this.DialogResult = false;
        }

        public DocumentReferenceViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get
            {
                return null;
            }
        }

        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        /// <summary>
        /// The entity argument is ignored. Both Show paths open the window with ShowDialog, which
        /// WPF requires before DialogResult can be set elsewhere in this class.
        /// </summary>
        public void Show(object Entity)
        {
            this.ShowDialog();
        }

        private void buttonAddDocument_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.AddDocumentHeaderReference(true);
        }

        private void buttonRemoveDocument_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.RemoveDocumentHeaderReference();
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.IsStep2Visible = true;
        }

        private void buttonBack_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.IsStep2Visible = false;
        }

        private void buttonAddQuantity_Click(object sender, RoutedEventArgs e)
        {
            // After the view model moves quantities between the available and added sets, both
            // grids are refreshed so they show the new amounts.
            this._viewModel.AddQuantity(this._viewModel.QuantityToAdd);
            this.gridAvailableDetails.RefreshData();
            this.gridAddedDetails.RefreshData();
        }

        private void buttonAddDetail_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.AddLine();
            this.gridAvailableDetails.RefreshData();
            this.gridAddedDetails.RefreshData();
        }

        private void buttonAddAllDetails_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.AddAll();
            this.gridAvailableDetails.RefreshData();
            this.gridAddedDetails.RefreshData();
        }

        private void buttonRemoveQuantity_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.RemoveQuantity(this._viewModel.QuantityToRemove);
            this.gridAvailableDetails.RefreshData();
            this.gridAddedDetails.RefreshData();
        }

        private void buttonRemoveDetail_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.RemoveLine();
            this.gridAvailableDetails.RefreshData();
            this.gridAddedDetails.RefreshData();
        }

        private void buttonRemoveAllDetails_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.RemoveAll();
            this.gridAvailableDetails.RefreshData();
            this.gridAddedDetails.RefreshData();
        }

        private void buttonConfirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false result from Save keeps the dialog open for correction, and only a
                // successful save closes it with true. Any exception is logged, closes the dialog
                // with false, and its message is shown to the user.
                if (!this._viewModel.Save()) return;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                this.DialogResult = false;
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33945), ex.Message);
            }
        }


        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        void IView.Close()
        {
            this.Close();
        }

        void IView.Show()
        {
            this.ShowDialog();
        }


        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // When no documents were referenced, both payment verification states are reset before
            // the dialog closes with false.
            if (this._viewModel.IsEmptyDocumentList())
            {
                this._viewModel.ResetVerificationMbwayPayment();
                this._viewModel.ResetVerificationGuitaPayment();
            }

            this.DialogResult = false;
        }

        public WindowTypes Type => WindowTypes.Entity;
    }
}
