/*
 * A web page panel that shows the partner licence page from a CRMWebViewModel, which it also uses
 * as its data context. Closing it marks the hosting DocumentPanel closed, tells the view model,
 * and then raises ViewClosed with the view model's ViewId.
 */
using System;
using RalnoRa.GC.Utils;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using DevExpress.Xpf.Docking;
using RalnoRa.Entities;
using RalnoRa.GC.Views.Widgets;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    public class CRMWebView : WebPage, IView
    {
        private CRMWebViewModel _viewModel;

        public CRMWebView(CRMWebViewModel viewModel) :
            base(new WebPageWidgetConfig())
        {
            _viewModel = viewModel;
            // The binding context is the view model, so bindings in the page resolve against
            // CRMWebViewModel (for example its Navigation).
            this.DataContext = _viewModel;
        }

        public object Ribbon
        {
            get { return null; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void Show(object Entity)
        {
            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void Close()
        {
            // If Parent is not a DocumentPanel, or is null, the exception is swallowed so the view
            // model and listeners are still notified below.
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception) { }

            _viewModel.OnViewClosed();

            // ViewClosed is raised last, after the view model has handled the close.
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.CRM; }
        }

        public ViewModelBase ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;
    }

    
}
