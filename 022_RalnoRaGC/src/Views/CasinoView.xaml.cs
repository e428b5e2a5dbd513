using System;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CasinoView.xaml
    /// </summary>
    
    public partial class CasinoView : UserControl, IView
    {
        private RalnoRa.GC.Core.ViewModel.CasinoViewModel _viewModel;

        /// <summary>
        ///  Initializes a new instance of the <see cref="CasinoView"/> class.
        /// </summary>
        public CasinoView()
        {
            InitializeComponent();
            casinoView.CasinoViewModel = SolitaireGames.Casino.CasinoViewModel.Load();
            casinoView.CasinoViewModel.Initialise();
        }


        /// <summary>
        ///  Initializes a new instance of the <see cref="CasinoView"/> class.
        /// </summary>
        /// <param name="viewModel">View model.</param>
        public CasinoView(RalnoRa.GC.Core.ViewModel.CasinoViewModel viewModel)
            : this()
        {
            _viewModel = viewModel;
        }

        /// <summary>
        ///  Occurs when [view closed].
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        ///  Gets the ribbon.
        /// </summary>
        /// <value>The ribbon.</value>
        public object Ribbon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        ///  Gets the view id.
        /// </summary>
        /// <value>The view id.</value>
        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        /// <summary>
        ///  Shows this instance.
        /// </summary>
        public void Show() { }

        /// <summary>
        ///  Shows the specified entity.
        /// </summary>
        /// <param name="Entity">The entity.</param>
        public void Show(Object Entity) { }

        /// <summary>
        ///  Closes this instance.
        /// </summary>
        public void Close()
        {
            try
            {
                ContentPresenter presenter;
                presenter = (Parent as ContentPresenter);

                if (presenter != null)
                {
                    DocumentPanel panel = (presenter.Parent as DocumentPanel);
                    if (panel != null)
                        panel.Closed = true;
                }

            }
            catch (Exception)
            {
            }

            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        ///  Called on [view closed].
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);
            }
            casinoView.CasinoViewModel.Save();
        }


        /// <summary>
        ///  Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Sale;
            }
        }

        /// <summary>
        ///  Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public ViewModelBase ViewModel
        {
            get
            {
                return _viewModel;
            }
        }
    }
}
