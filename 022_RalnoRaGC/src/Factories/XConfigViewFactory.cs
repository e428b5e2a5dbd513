using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    /// <summary>
    /// Appends the preferences view; the view model must be a XConfigViewModel.
    /// </summary>
    public class XConfigViewFactory : ViewFactory
    {
        public XConfigViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new XConfigView((XConfigViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
