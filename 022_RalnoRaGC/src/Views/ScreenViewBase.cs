using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// What the screens the main window hosts share (IView): the view model bound on Show, an entity handed to Show
    /// shown by the view model, the ribbon named MainRibbon in the screen's XAML (the main window builds the view
    /// model's menu into it), and the closing: the hosting document panel marked closed, the view model told, ViewClosed
    /// raised. The plain screens that only show their view model derive from it.
    /// </summary>
    public class ScreenViewBase : UserControl, IView
    {
        private readonly ViewModelBase _viewModel;

        /// <summary>For the XAML designer only.</summary>
        protected ScreenViewBase()
        {
        }

        protected ScreenViewBase(ViewModelBase viewModel)
        {
            _viewModel = viewModel;
            Loaded += View_Loaded;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public ViewModelBase ViewModel
        {
            get { return _viewModel; }
        }

        public object Ribbon
        {
            get { return FindName("MainRibbon"); }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public virtual WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        public virtual void Show()
        {
            DataContext = _viewModel;
            Visibility = Visibility.Visible;
        }

        /// <summary>The entity (a record chosen in a list, a link) is shown by the view model.</summary>
        public void Show(object Entity)
        {
            if (Entity != null)
            {
                _viewModel.BaseSetModel(Entity);
            }
            DataContext = _viewModel;
            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            if (Parent is ContentPresenter presenter && presenter.Parent is DocumentPanel panel)
            {
                panel.Closed = true;
            }

            _viewModel.OnViewClosed();
            ViewClosed?.Invoke(this, new ViewClosedEventArgs(_viewModel.ViewId));
        }
    }
}
