/*
 * Acts as a document view that implements IView around an injected PointsDiscountViewModel. It
 * subscribes to the presenter's status-reason request, so it can ask the user for text in a
 * dialog, and it calls OnViewLoaded on the first Loaded event. On Enter, the text boxes push their
 * bound text to the view model before moving focus, so the view model sees what was typed. The
 * lookup buttons pass the box's value, or null, to the view model's Find methods. Close marks the
 * hosting DocumentPanel as closed, tells the view model, and then raises ViewClosed.
 */
namespace RalnoRa.GC.Views
{
    using DevExpress.Xpf.Editors;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core.Presenter;
    using RalnoRa.GC.Core.ViewModel;
    using RalnoRa.GC.Utils;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    using Key = System.Windows.Input.Key;

    /// <summary>
    /// Lógica de interacción para PointsDiscountView.xaml
    /// </summary>
    public partial class PointsDiscountView : UserControl, IView<PointsDiscountViewModel>, IView
    {
        private PointsDiscountViewModel _viewModel;

        /// <summary>
        /// The view model's presenter must be a PointsDiscountPresenter, because its
        /// DocumentStatusReasonRequest event is subscribed to here.
        /// </summary>
        public PointsDiscountView(PointsDiscountViewModel viewModel)
            : base()
        {
            this.InitializeComponent();

            this._viewModel = viewModel;
            (this._viewModel.Presenter as RalnoRa.Presenter.PointsDiscountPresenter).DocumentStatusReasonRequest += new EventHandler<DocumentStatusReasonRequestEventArgs>(_presenter_DocumentStatusReasonRequest);
            this.DataContext = this._viewModel;
            this.Loaded += new RoutedEventHandler(PointsDiscountView_Loaded);

        }



        /// <summary>
        /// The handler unsubscribes itself first, so OnViewLoaded and the initial focus run only on
        /// the first Loaded, even if the control is loaded again.
        /// </summary>
        void PointsDiscountView_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= new RoutedEventHandler(PointsDiscountView_Loaded);
            this._viewModel.OnViewLoaded();

            this.uiDocumentTypeValue.Focus();
        }

        ~PointsDiscountView()
        {
            (this._viewModel.Presenter as RalnoRa.Presenter.PointsDiscountPresenter).DocumentStatusReasonRequest -= new EventHandler<DocumentStatusReasonRequestEventArgs>(_presenter_DocumentStatusReasonRequest);
        }

        /// <summary>
        /// Returns the MainRibbon defined in the XAML to callers that use the view interface.
        /// </summary>
        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public string ViewId
        {
            get { return this._viewModel.ViewId; }
        }

        ViewModelBase IView.ViewModel
        {
            get { return this._viewModel; }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        public PointsDiscountViewModel ViewModel
        {
            get { return this._viewModel; }
        }

        public void Show()
        {
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Walks up Parent from a ContentPresenter to a DocumentPanel and sets Closed. Any
        /// exception in that step is swallowed, so OnViewClosed and ViewClosed still run. When the
        /// view is not hosted in that chain, only the notifications happen.
        /// </summary>
        public void Close()
        {
            try
            {
                ContentPresenter contentPresenter = this.Parent as ContentPresenter;

                if (contentPresenter != null)
                {
                    DevExpress.Xpf.Docking.DocumentPanel panel = contentPresenter.Parent as DevExpress.Xpf.Docking.DocumentPanel;

                    if (panel != null)
                        panel.Closed = true;
                }
            }
            catch (Exception) { }

            this._viewModel.OnViewClosed();

            // ViewClosed carries the view model's ViewId, which lets listeners tell which view has
            // closed.
            if (this.ViewClosed != null)
                this.ViewClosed(this, new ViewClosedEventArgs(this._viewModel.ViewId));
        }

        #region IView<PointsDiscountViewModel> Members

        public void Show(object Entity)
        {
        }

        #endregion

        #region IView Members

        public void ShowEntity(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// The customer editor opens only when AccountId differs from the empty string.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.AccountId != "")
                this._viewModel.EditCustomerInfo();
        }

        /// <summary>
        /// UpdateSource pushes the typed salesman id to the view model before focus leaves the box.
        /// Setting Handled stops the bubbling Enter, so UserControl_KeyDown does not move focus a
        /// second time.
        /// </summary>
        private void uiSalesmanIdValue_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BindingExpression be = this.uiSalesmanIdValue.GetBindingExpression(TextEditBase.TextProperty);

                if (be != null)
                    be.UpdateSource();

                RalnoRa.GC.Utils.Utils.FocusNext();

                e.Handled = true;
            }
        }

        /// <summary>
        /// The lookup buttons share one pattern: the button box's value as text, or null when it is
        /// empty or the sender is not a TextButtonBox, is passed to FindEntity, FindUser or
        /// FindDocument.
        /// </summary>
        private void uiEntityKeyValue_EventButtonClick(object sender, RoutedEventArgs e)
        {
            string Id = null;

            if (sender != null && sender is TextButtonBox && (sender as TextButtonBox).EditValue != null)
                Id = (sender as TextButtonBox).EditValue.ToString();

            _viewModel.FindEntity(Id);
        }

        private void uiSalesmanIdValue_EventButtonClick(object sender, RoutedEventArgs e)
        {
            string Id = null;

            if (sender != null && sender is TextButtonBox && (sender as TextButtonBox).EditValue != null)
                Id = (sender as TextButtonBox).EditValue.ToString();

            _viewModel.FindUser(Id);
        }

        private void uiDocumentNumberValue_EventButtonClick(object sender, RoutedEventArgs e)
        {
            string Id = null;

            if (sender != null && sender is TextButtonBox && (sender as TextButtonBox).EditValue != null)
                Id = (sender as TextButtonBox).EditValue.ToString();

            _viewModel.FindDocument(Id);
        }

        private void uiEntityKeyValue_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BindingExpression be = this.uiEntityKeyValue.GetBindingExpression(TextEditBase.TextProperty);

                if (be != null)
                    be.UpdateSource();

                RalnoRa.GC.Utils.Utils.FocusNext();

                e.Handled = true;
            }
        }

        /// <summary>
        /// The dialog limits input to e.TextMaxLength. Only when the user confirms are Handled and
        /// StatusReason set. On cancel, the event args stay unchanged for the presenter to inspect.
        /// </summary>
        void _presenter_DocumentStatusReasonRequest(object sender, DocumentStatusReasonRequestEventArgs e)
        {
            TextRequestView dialog = new TextRequestView(RalnoRa.Utils.Localization.Language.Translate(33968),
                                                         RalnoRa.Utils.Localization.Language.Translate(33969), null, e.TextMaxLength);

            if (dialog.ShowDialog() == true)
            {
                e.Handled = true;
                e.StatusReason = dialog.Text;
            }
        }

        /// <summary>
        /// Enter that reaches this handler moves focus on, while F10 saves the document with a null
        /// argument. Boxes that mark Enter as handled keep it from arriving here.
        /// </summary>
        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                RalnoRa.GC.Utils.Utils.FocusNext();
            }
            else if (e.Key == Key.F10)
            {
                _viewModel.SaveDocument(null);
            }
        }

        private void uiAddDetailIndividual_Click(object sender, RoutedEventArgs e)
        {
            string KeyIem = null;

            if (sender != null && sender is TextButtonBox && (sender as TextButtonBox).EditValue != null)
                KeyIem = (sender as TextButtonBox).EditValue.ToString();

            this._viewModel.GetItem(KeyIem);
        }

        /// <summary>
        /// Empty text calls GetItem(null). Otherwise the binding is pushed and focus moves on, with
        /// no GetItem call from this handler. Marking the preview event as handled suppresses the
        /// KeyDown events, so the control-level handler does not act on this Enter.
        /// </summary>
        private void uiItemKeyIdValue_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (string.IsNullOrEmpty(this.uiItemKeyIdValue.Text))
                {
                    this._viewModel.GetItem(null);
                }
                else
                {
                    BindingExpression be = this.uiItemKeyIdValue.GetBindingExpression(TextEditBase.TextProperty);

                    if (be != null)
                        be.UpdateSource();

                    RalnoRa.GC.Utils.Utils.FocusNext();
                }

                e.Handled = true;
            }
        }
    }
}
