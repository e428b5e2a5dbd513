/*
 * Opens an RMA editor as a modal dialog. RMADialogViewArguments carries the caller's inputs (new
 * or existing RMA, service order, view model) and returns WasSaved. The window copies the service
 * order onto the view model and then either starts a new RMA or loads the given one. A save from
 * the ribbon goes through the view model, and only its saved event closes the window with a true
 * result. Closing detaches every handler the constructor attached.
 */
using DevExpress.Xpf.Bars;
using System;
using System.Windows;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Framework;
using RalnoRa.GC.Widgets;
using System.ComponentModel;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Filled in by the caller before the dialog opens. The dialog writes WasSaved back, so the
    /// caller can read it after ShowDialog returns.
    /// </summary>
    public class RMADialogViewArguments
    {
        private bool _isNew;

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        /// <summary>
        /// Set to true only by the dialog's saved-event handler; otherwise it keeps whatever the
        /// caller put in.
        /// </summary>
        private bool _wasSaved;

        public bool WasSaved
        {
            get { return _wasSaved; }
            set { _wasSaved = value; }
        }

        private RMA _rma;

        public RMA RMA
        {
            get { return _rma; }
            set { _rma = value; }
        }

        private ServiceOrder _serviceOrder;

        public ServiceOrder ServiceOrder
        {
            get { return _serviceOrder; }
            set { _serviceOrder = value; }
        }

        private RMAViewModel _viewModel;

        public RMAViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public RMADialogViewArguments(RMAViewModel viewModel)
        {
            _viewModel = viewModel;
        }
    }

    /// <summary>
    /// Interaction logic for RMADialogView.xaml
    /// </summary>
    public partial class RMADialogView : DevExpress.Xpf.Core.DXWindow
    {
        private RMAViewModel _viewModel;
        private RMADialogViewArguments _args;
        private ShortcutKeyManager _shortcutKeyManager;

        public RMAViewModel ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// The shortcut manager, the view-model event and the Closing handler subscribed here are
        /// all removed again in RMADialogView_Closing.
        /// </summary>
        public RMADialogView(RMADialogViewArguments args)
        {
            DXToolWindow tw = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/invoice.png",
                IconPathType = UriKind.Absolute
            });

            InitializeComponent();

            _shortcutKeyManager = new ShortcutKeyManager();
            rmaUC.PreviewKeyDown += _shortcutKeyManager.KeyDownShortcut;
            rmaUC.KeyUp += _shortcutKeyManager.KeyUpShortcut;

            _args = args;

            _viewModel = args.ViewModel;
            // The service order is assigned before the RMA is created or loaded, so it is already
            // on the view model when either happens.
            _viewModel.CurrentServiceOrder = _args.ServiceOrder;
            _viewModel.OnEntitySavedEvent += _viewModel_OnEntitySavedEvent;
            // When IsNew is true, args.RMA is ignored and the view model creates the entity
            // itself.
            if (_args.IsNew)
            {
                _viewModel.NewEntity(null);
            }
            else
            {
                _viewModel.CurrentRMA = _args.RMA;
            }

            Closing += RMADialogView_Closing;
            DataContext = _viewModel;
        }

        private void uiExit_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Closes the dialog with a false result and leaves WasSaved unchanged.
            DialogResult = false;
        }

        /// <summary>
        /// Raised by the view model after a successful save. Setting DialogResult closes the modal
        /// window, so the caller sees WasSaved true and a true result.
        /// </summary>
        private void _viewModel_OnEntitySavedEvent(object sender, EntitySavedEventArgs<RMA> e)
        {
            _args.WasSaved = true;
            DialogResult = true;
        }

        private void uiRMASave_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Does not close the window itself; it closes only if the view model raises
            // OnEntitySavedEvent.
            _viewModel.Save();
        }

        /// <summary>
        /// The view model comes from the caller and can outlive this window. Detaching here keeps
        /// it from holding on to the closed dialog or calling the saved handler on it again.
        /// </summary>
        private void RMADialogView_Closing(object sender, CancelEventArgs e)
        {
            rmaUC.PreviewKeyDown -= _shortcutKeyManager.KeyDownShortcut;
            rmaUC.KeyUp -= _shortcutKeyManager.KeyUpShortcut;
            _viewModel.OnEntitySavedEvent -= _viewModel_OnEntitySavedEvent;
        }

        private void uiDigitalArchive_ItemClick(object sender, ItemClickEventArgs e)
        {

        }
    }
}
