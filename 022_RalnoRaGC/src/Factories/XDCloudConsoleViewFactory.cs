using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    /// <summary>
    /// Appends the XDCloud console view; the view model must be a XDCloudConsoleViewModel.
    /// </summary>
    public class XDCloudConsoleViewFactory : ViewFactory
    {
        public XDCloudConsoleViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new XDCloudConsoleView((XDCloudConsoleViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
